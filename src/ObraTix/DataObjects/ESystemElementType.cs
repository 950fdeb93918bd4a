using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace ObraTix.DataObjects
{
    /// <summary>
    /// Members after Undefined take implicit values counted by their position, so ManagementModule
    /// is 1 and DeviceUpdaterModule is 64. Add new members only at the end of the implicit run,
    /// before System. Inserting or reordering shifts every later value, and stored or serialized
    /// numbers would then name other elements. The pinned values 999 and 1000 sit outside that run
    /// so it can grow without reaching them, as long as it stays below 999.
    /// </summary>
    public enum ESystemElementType
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Management module
        /// </summary>
        ManagementModule,

        /// <summary>
        /// Device module
        /// </summary>
        DeviceModule,

        /// <summary>
        /// Licence package module
        /// </summary>
        LicenceModule,

        /// <summary>
        /// Passwords module
        /// </summary>
        PasswordsModule,

        /// <summary>
        /// Plans module
        /// </summary>
        PlanModule,

        /// <summary>
        /// Scheduler module
        /// </summary>
        ScheduleModule,

        /// <summary>
        /// Settings module
        /// </summary>
        SettingsModule,

        /// <summary>
        /// Storages module
        /// </summary>
        StorageModule,

        /// <summary>
        /// User logs module
        /// </summary>
        UserLogsModule,

        /// <summary>
        /// Network module
        /// </summary>
        NetworkModule,

        /// <summary>
        /// Device element
        /// </summary>
        Device,

        /// <summary>
        /// Statistics module
        /// </summary>
        StatisticsModule,

        /// <summary>
        /// Task module
        /// </summary>
        TaskModule,

        /// <summary>
        /// Telemetry module
        /// </summary>
        TelemetryModule,

        /// <summary>
        /// UI module
        /// </summary>
        UIModule,

        /// <summary>
        /// Info module
        /// </summary>
        InfoModule,

        /// <summary>
        /// User
        /// </summary>
        User,

        /// <summary>
        /// Plan
        /// </summary>
        Plan,

        /// <summary>
        /// Password
        /// </summary>
        Password,

        /// <summary>
        /// Storage
        /// </summary>
        Storage,

        /// <summary>
        /// Scheduler
        /// </summary>
        Scheduler,

        /// <summary>
        /// Task
        /// </summary>
        Task,

        /// <summary>
        /// Task package
        /// </summary>
        TaskPackage,

        /// <summary>
        /// Cloud Endpoint
        /// </summary>
        CloudEndpoint,

        /// <summary>
        /// Schedule
        /// </summary>
        Schedule,

        /// <summary>
        /// Licence package
        /// </summary>
        LicencePackage,

        /// <summary>
        /// Cloud account
        /// </summary>
        CloudAccount,

        /// <summary>
        /// Group module
        /// </summary>
        GroupModule,

        /// <summary>
        /// Users database
        /// </summary>
        UsersDatabase,

        /// <summary>
        /// Group
        /// </summary>
        Group,

        /// <summary>
        /// Microsoft 365 module
        /// </summary>
        Microsoft365Module,

        /// <summary>
        /// Microsoft 365 user
        /// </summary>
        Microsoft365User,

        /// <summary>
        /// Microsoft 365 registrar
        /// </summary>
        Microsoft365Registrar,

        /// <summary>
        /// Mails module
        /// </summary>
        MailsModule,

        /// <summary>
        /// Git module
        /// </summary>
        GitModule,

        /// <summary>
        /// Git repository
        /// </summary>
        GitRepository,

        /// <summary>
        /// Git user
        /// </summary>
        GitRegistrar,

        /// <summary>
        /// Git organization
        /// </summary>
        GitOrganization,

        /// <summary>
        /// Slack module
        /// </summary>
        SlackModule,

        /// <summary>
        /// VMware module
        /// </summary>
        VMwareModule,

        /// <summary>
        /// VMware virtual machine
        /// </summary>
        VMwareVirtualMachine,

        /// <summary>
        /// VMware vCenter server
        /// </summary>
        VMwarevCenter,

        /// <summary>
        /// VMware ESXi server
        /// </summary>
        VMwareESXi,

        /// <summary>
        /// VMware host server
        /// </summary>
        VMwareHost,

        /// <summary>
        /// VMware host socket
        /// </summary>
        VMwareHostSocket,

        /// <summary>
        /// GitLab group
        /// </summary>
        GitLabGroup,

        /// <summary>
        /// Verification process
        /// </summary>
        CopyVerificationProcess,

        /// <summary>
        /// Jira module
        /// </summary>
        JiraModule,

        /// <summary>
        /// Jira organization
        /// </summary>
        JiraOrganization,

        /// <summary>
        /// Jira user
        /// </summary>
        JiraUser,

        /// <summary>
        /// Reports module
        /// </summary>
        ReportsModule,

        /// <summary>
        /// IdP module
        /// </summary>
        IdPModule,

        /// <summary>
        /// IdP element
        /// </summary>
        IdP,

        /// <summary>
        /// Hyper-V module
        /// </summary>
        HyperVModule,

        /// <summary>
        /// Hyper-V virtual machine
        /// </summary>
        HyperVVirtualMachine,

        /// <summary>
        /// Hyper-V server
        /// </summary>
        HyperVServer,

        /// <summary>
        /// Hyper-V host socket
        /// </summary>
        HyperVHostSocket,

        /// <summary>
        /// Hyper-V host
        /// </summary>
        HyperVHost,

        /// <summary>
        /// Hyper-V cluster
        /// </summary>
        HyperVCluster,

        /// <summary>
        /// Storage task
        /// </summary>
        StorageTask,

        /// <summary>
        /// Cleanup garbage task
        /// </summary>
        CleanupGarbageModule,

        /// <summary>
        /// Azure DevOps project
        /// </summary>
        AzureDevOpsProject,

        /// <summary>
        /// Device updater module
        /// </summary>
        DeviceUpdaterModule,

        /// <summary>
        /// System elements
        /// </summary>
        System = 999,

        /// <summary>
        /// Test module
        /// </summary>
        TestModule = 1000,
    }
}
