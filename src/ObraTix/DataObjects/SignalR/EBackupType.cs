using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Defines which type of backup is running. This have to be declared in the DeviceDriver, the devices list only limits it.
    /// If DeviceDriver will declare backup type not inserted in the devices list i.e. EBackupType.FTP (the FTP will return code=-4),
    /// then system will try to assign it to the device that has empty list of the BackupTypeRestrict.
    /// If there is no such device connected, then API will return NoAppropriateClientFoundSelectFirstAvailableHasBeenRun flag.
    /// In such situation, DeviceDriver should set FTP backup type (sent to the ManagementService) to EBackupType.Files,
    /// send additional warning, cancel the FTP backup and start it again but with filesystem backup type (there might be another device with backuptype FTP waiting).
    /// </summary>
    public enum EBackupType
    {
        /// <summary>
        /// unknown type - use only when there is an error
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// any type of filesystem backup
        /// </summary>
        Files = 1,

        /// <summary>
        /// unused
        /// </summary>
        HDD = 2,

        /// <summary>
        /// any type of FTP backup
        /// </summary>
        FTP = 3,

        /// <summary>
        /// backup uses MSGraphClient and OneDrivePush
        /// </summary>
        Microsoft365 = 4,

        /// <summary>
        /// backup uses GitCloudClient
        /// </summary>
        Git = 5,

        /// <summary>
        /// backup uses VMware subsystem
        /// </summary>
        VMware = 6,

        /// <summary>
        /// backup uses GitLab group API
        /// </summary>
        GitLab = 7,

        /// <summary>
        /// backup uses Jira organization API
        /// </summary>
        Jira = 8,

        /// <summary>
        /// backup uses Hyper-V subsystem
        /// </summary>
        HyperV = 9,

        /// <summary>
        /// backup uses GitHub organization API
        /// </summary>
        GitHub = 10,

        /// <summary>
        /// Bitbucket is pinned to 11 like its neighbours, so only new values may be appended.
        /// Values here are explicit, so reordering members is harmless but reusing a number is not.
        /// The FTP case in the summary shows the fallback rule: a type not in a device's restrict
        /// list goes to a device with an empty list, else the driver falls back to Files.
        /// </summary>
        Bitbucket = 11,

        /// <summary>
        /// backup uses GitLab repositories API
        /// </summary>
        GitLabRepositories = 12,

        /// <summary>
        /// backup uses Azure DevOps API
        /// </summary>
        AzureDevOps = 13,

        /// <summary>
        /// backup uses Jira API
        /// </summary>
        JiraGranular = 14,

        /// <summary>
        /// backup uses MicrosoftSharePoint API
        /// </summary>
        MicrosoftSharePoint = 15,

        /// <summary>
        /// backup uses AtlassianConfluence API
        /// </summary>
        AtlassianConfluence = 16,
    }
}
