/*
 * Endpoint functionalities in numbered blocks: 0 to 10 for licensed endpoints, the 1000s for
 * backups, the 2000s for storages, the 3000s for browsers and the 4000s for servers, appliances
 * and unlimited usage.
 */
namespace GallaVio.Licences.Enum
{
    public enum EEndpointFunctionality
    {
        Unknown = 0,
        Worker = 1,
        Microsoft365User = 2,
        GitRepository = 3,
        VMwareHost = 4,
        VMwareHostCpuSocket = 5,
        JiraUser = 6,
        GitProtectEnterprise = 7,
        GitProtectPro = 8,
        VMwareVirtualAgents = 9,
        MobileDevice = 10,

        FileBackup = 1000,
        HDDImageBackup = 1001,
        FTPBackup = 1002,
        Microsoft365Backup = 1003,
        VMwareBackup = 1004,
        GitBackup = 1005,
        JiraBackup = 1006,

        LocalStorage = 2000,
        SMBStorage = 2001,
        FTPStorage = 2002,
        AmazonS3Storage = 2003,
        NFSStorage = 2004,
        AzureStorage = 2005,

        BackupBrowser = 3000,
        FileBrowser = 3001,
        DiskBrowser = 3002,
        Microsoft365Browser = 3003,

        ISCSIServer = 4000,
        VMwareVirtualAppliance = 4001,

        /// <summary>
        /// Every value here is explicit, so a new member must take an unused number and must not
        /// shift any existing one.
        /// </summary>
        UnlimitedUsage = 4002
    }
}
