using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Every value is pinned, so the numbers stay fixed however the list is edited. A new plan type
    /// must take the next free number, 34, and an existing number must never be reused. Retention
    /// is described as a purge plan, so its name and its summary differ. Import starts a download
    /// when the backup id and plan elements are missing, so callers leave them unset to start one.
    /// </summary>
    public enum EPlanType
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Backup plan definition
        /// </summary>
        Backup = 1,

        /// <summary>
        /// Restore plan definition
        /// </summary>
        Restore = 2,

        /// <summary>
        /// Purge plan definition
        /// </summary>
        Retention = 3,

        /// <summary>
        /// Export plan definition (data will be copied to cloud space and prepared for download)
        /// </summary>
        Export = 4,

        /// <summary>
        /// Import plan definition (files from cloud will be put into device) (downlaod will be started if backupid and plan elements are missing)
        /// </summary>
        Import = 5,

        /// <summary>
        /// Sending telemetry plan
        /// </summary>
        SendTelemetry = 6,

        /// <summary>
        /// Verificate licence package plan
        /// </summary>
        VerifyLicencePackage = 7,

        /// <summary>
        /// File statistics processing procedure
        /// </summary>
        StatisticsProcessing = 8,

        /// <summary>
        /// Device informations procedure
        /// </summary>
        InfoCollecting = 9,

        /// <summary>
        /// Planned telemetry refreshing plan
        /// </summary>
        RefreshTelemetry = 10,

        /// <summary>
        /// Planned storages refreshing procedure
        /// </summary>
        RefreshStoragesData = 11,

        /// <summary>
        /// Planned users refreshing plan
        /// </summary>
        SynchronizeUsers = 12,

        /// <summary>
        /// Local agent via tcp 
        /// </summary>
        RunDiskServer = 13,

        /// <summary>
        /// Removing device procedure
        /// </summary>
        Remove = 14,

        /// <summary>
        /// Verify that device is still online
        /// </summary>
        VerifyIdleDevices = 15,

        /// <summary>
        /// Git repositories synchronization
        /// </summary>
        SynchronizeGitRepositories = 16,

        /// <summary>
        /// VMware servers synchronization
        /// </summary>
        SynchronizeVMwareServer = 17,

        /// <summary>
        /// Refresh data store info
        /// </summary>
        RefreshDataStoreInfo = 18,

        /// <summary>
        /// Instant recovery VMware Virtual Machine
        /// </summary>
        VMwareInstantRestore = 19,

        /// <summary>
        /// Storage replication
        /// </summary>
        StorageReplication = 20,

        /// <summary>
        /// Verification process is running on the device
        /// </summary>
        Verification = 21,

        SynchronizeJiraOrganization = 22,

        SendPeriodicReport = 23,

        CreateStorageUsageReports = 24,

        CreateSLAReport = 25,

        /// <summary>
        /// Hyper-V server synchronization
        /// </summary>
        SynchronizeHyperVServer = 26,

        /// <summary>
        /// Instant recovery of Hyper-V virtual machine
        /// </summary>
        HyperVInstantRestore = 27,

        CleanupStorageUnusedData = 28,

        CleanupGarbage = 29,

        StatisticCleanup = 30,

        DevicesUpdate = 31,

        SynchronizeSites = 32,

        SynchronizeConfluenceSite = 33,
    }
}
