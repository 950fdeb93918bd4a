/*
 * Plain data classes that System.Text.Json maps to and from camelCase JSON through
 * JsonPropertyName attributes; none of them has any logic beyond holding values. The types nest: a
 * Plan carries schedule, storage, compression, encryption, custom-action, notification and
 * organization-property objects, and a LocalLicencePackage carries LocalLicence entries that each
 * carry LocalLicenceFeature lists. Members typed as object or object[] take any JSON shape, which
 * System.Text.Json reads back as JsonElement values. The caller must check them before use.
 * Because there are no constructors or validation, a property absent from the JSON keeps its
 * initializer or its type default.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;
using GallaVio.Shared;

namespace ObraTix.DataObjects
{
    /// <summary>
    /// Holds only an identifier under "id". If the payload has no "id", the property keeps the Guid
    /// default.
    /// </summary>
    public class DataContext
    {
        [JsonPropertyName("id")] public Guid Id { get; set; }
    }

    namespace SignalR
    {
        /// <summary>
        /// The list starts empty, so a payload without the property yields an empty list rather
        /// than null. An explicit JSON null still replaces it with null.
        /// </summary>
        public class BackupPlanSummaryConfig
        {
            [JsonPropertyName("backupPlanSummaryOptions")]
            public List<object> BackupPlanSummaryOptions { get; set; } = new();
        }

        public class DeviceStatus
        {
            /// <summary>
            /// These three detailed statuses are grouped as critical errors. The field is static,
            /// so the serializer does not write it. It is readonly, so the array reference cannot
            /// be reassigned, but its elements can still be replaced.
            /// </summary>
            public static readonly EDeviceStatusDetails[] CriticalErrorStatuses =
            [
                EDeviceStatusDetails.Duplicated,
                EDeviceStatusDetails.NoLicenceAttached,
                EDeviceStatusDetails.LicenceExpired
            ];

            /// <summary>
            /// Two views of one device: a coarse simple status and a detailed enum value, which
            /// CriticalErrorStatuses is matched against.
            /// </summary>
            [JsonPropertyName("simpleStatus")] public ESimpleStatus SimpleStatus { get; set; }

            [JsonPropertyName("status")] public EDeviceStatusDetails Status { get; set; }

            /// <summary>
            /// The keys are integers but are written as JSON property-name strings; for example,
            /// key 3 becomes "3". The values are untyped objects.
            /// </summary>
            [JsonPropertyName("statuses")] public Dictionary<int, object> Statuses { get; private set; }
        }

        /// <summary>
        /// Summary of one Git organization plan. Name and AdditionalCredentials have initializers,
        /// so they are never null when those properties are absent from the JSON.
        /// </summary>
        public class GitOrganizationPlanInfo
        {
            [JsonPropertyName("id")] public Guid Id { get; set; }

            [JsonPropertyName("name")] public string Name { get; set; } = "";

            [JsonPropertyName("backupType")] public EBackupType BackupType { get; set; }

            [JsonPropertyName("includeMetadata")] public bool IncludeMetadata { get; set; }

            [JsonPropertyName("repoCount")] public int RepoCount { get; set; }

            /// <summary>
            /// Nested success, warning and error counters. If the JSON has no "lastStatus", this
            /// reference stays null.
            /// </summary>
            [JsonPropertyName("lastStatus")] public LastStatus LastStatus { get; set; }

            [JsonPropertyName("planFinishedTime")] public long PlanFinishedTime { get; set; }

            [JsonPropertyName("isRunning")] public bool IsRunning { get; set; }

            /// <summary>
            /// The flag and the AdditionalCredentials array are separate properties, and nothing
            /// here ties one to the other.
            /// </summary>
            [JsonPropertyName("useExtraCredentials")]
            public bool UseExtraCredentials { get; set; }

            [JsonPropertyName("additionalCredentials")]
            public object[] AdditionalCredentials { get; set; } = [];
        }

        /// <summary>
        /// The identifier is a string here, not a Guid as in the plan classes. None of the string
        /// properties has an initializer, so any that are absent from the payload stay null.
        /// </summary>
        public class JiraOrganization
        {
            [JsonPropertyName("id")] public string Id { get; set; }

            [JsonPropertyName("name")] public string Name { get; set; }

            [JsonPropertyName("projectAmount")] public int ProjectAmount { get; set; }

            /// <summary>
            /// Nothing here checks that protected amounts stay within the total amounts. Both pairs
            /// are copied as sent.
            /// </summary>
            [JsonPropertyName("protectedProjectAmount")]
            public int ProtectedProjectAmount { get; set; }

            [JsonPropertyName("userAmount")] public int UserAmount { get; set; }

            [JsonPropertyName("protectedUserAmount")]
            public int ProtectedUserAmount { get; set; }

            [JsonPropertyName("isDisabled")] public bool IsDisabled { get; set; }

            [JsonPropertyName("synchronizationInProgress")]
            public bool SynchronizationInProgress { get; set; }

            [JsonPropertyName("apiUrl")] public string ApiUrl { get; set; }

            [JsonPropertyName("defaultWorkerId")] public string DefaultWorkerId { get; set; }

            [JsonPropertyName("isCreatedByMarketplace")]
            public bool IsCreatedByMarketplace { get; set; }

            [JsonPropertyName("isTokenInvalid")] public bool IsTokenInvalid { get; set; }

            [JsonPropertyName("notConfigured")] public bool NotConfigured { get; set; }
        }

        /// <summary>
        /// Three independent counters that default to zero when missing. There is no total, so any
        /// sum must be computed by the reader.
        /// </summary>
        public class LastStatus
        {
            [JsonPropertyName("successes")] public int Successes { get; set; }

            [JsonPropertyName("warnings")] public int Warnings { get; set; }

            [JsonPropertyName("errors")] public int Errors { get; set; }
        }

        /// <summary>
        /// Because the platforms are stored in a HashSet, a JSON array that names the same platform
        /// twice deserializes to a set of one.
        /// </summary>
        public class LicenceFeatureEntry
        {
            [JsonPropertyName("endpointFunctionality")]
            public EEndpointFunctionality EndpointFunctionality { get; set; }

            [JsonPropertyName("supportedPlatforms")]
            public HashSet<EDevicePlatform> SupportedPlatforms { get; set; }
        }

        /// <summary>
        /// Init-only properties can be filled by the deserializer or an object initializer but not
        /// changed afterwards, so an update means building a new instance.
        /// </summary>
        public class LocalLicence
        {
            [JsonPropertyName("id")] public Guid Id { get; init; }

            [JsonPropertyName("versionStamp")] public string VersionStamp { get; init; }

            [JsonPropertyName("name")] public string Name { get; init; }

            [JsonPropertyName("hasUnlimitedUsage")]
            public bool HasUnlimitedUsage { get; init; }

            [JsonPropertyName("totalQuantity")] public int TotalQuantity { get; init; }

            [JsonPropertyName("totalVisibleQuantity")]
            public int TotalVisibleQuantity { get; init; }

            [JsonPropertyName("unusedQuantity")] public int UnusedQuantity { get; init; }

            /// <summary>
            /// System.Text.Json fills interface-typed collections such as ICollection and
            /// IEnumerable with a List. Code that needs another collection type must convert it.
            /// </summary>
            [JsonPropertyName("usedBy")] public ICollection<EndpointInfo> UsedBy { get; init; }

            [JsonPropertyName("features")] public IEnumerable<LocalLicenceFeature> Features { get; init; }

            [JsonPropertyName("platforms")] public IEnumerable<EDevicePlatform> Platforms { get; init; }

            [JsonPropertyName("licenceType")] public ELicenceType LicenceType { get; init; }
        }

        /// <summary>
        /// Unlike LicenceFeatureEntry, SupportedPlatforms here is a plain IEnumerable, so duplicate
        /// platforms in the JSON are kept.
        /// </summary>
        public class LocalLicenceFeature
        {
            [JsonPropertyName("endpointFunctionality")]
            public EEndpointFunctionality EndpointFunctionality { get; set; }

            [JsonPropertyName("supportedPlatforms")]
            public IEnumerable<EDevicePlatform> SupportedPlatforms { get; set; }

            /// <summary>
            /// Free-form string parameters keyed by name. Their meaning depends on
            /// EndpointFunctionality and is not interpreted here.
            /// </summary>
            [JsonPropertyName("parameters")] public Dictionary<string, string> Parameters { get; set; }
        }

        /// <summary>
        /// Top-level licence record whose properties are all init-only. Timestamps and validity
        /// bounds are raw long values with no unit conversion or range check applied.
        /// </summary>
        public class LocalLicencePackage
        {
            [JsonPropertyName("id")] public Guid Id { get; init; }

            [JsonPropertyName("versionStamp")] public string VersionStamp { get; init; }

            [JsonPropertyName("databaseVersionStamp")]
            public string DatabaseVersionStamp { get; init; }

            [JsonPropertyName("packageType")] public ELicencePackageType PackageType { get; init; }

            [JsonPropertyName("validFrom")] public long ValidFrom { get; init; }

            [JsonPropertyName("validTo")] public long ValidTo { get; init; }

            [JsonPropertyName("isNFR")] public bool IsNFR { get; init; }

            [JsonPropertyName("isBlocked")] public bool IsBlocked { get; init; }

            /// <summary>
            /// The contained licences are deserialized recursively as LocalLicence objects, each
            /// with its own feature list.
            /// </summary>
            [JsonPropertyName("licences")] public IEnumerable<LocalLicence> Licences { get; init; }

            [JsonPropertyName("packageFeatures")]
            public IEnumerable<LocalLicencePackageFeature> PackageFeatures { get; init; }

            [JsonPropertyName("lastVerificationTime")]
            public long LastVerificationTime { get; init; }

            [JsonPropertyName("isUsed")] public bool IsUsed { get; init; }

            [JsonPropertyName("creationTimestamp")]
            public long CreationTimestamp { get; init; }

            [JsonPropertyName("modificationTimestamp")]
            public long ModificationTimestamp { get; init; }

            /// <summary>
            /// SettlementMode, ValidityOffset and SettledUntil are stored independently. Nothing
            /// here relates SettledUntil to ValidFrom or ValidTo.
            /// </summary>
            [JsonPropertyName("settlementMode")] public ESettlementMode SettlementMode { get; init; }

            [JsonPropertyName("validityOffset")] public long ValidityOffset { get; init; }

            [JsonPropertyName("settledUntil")] public long SettledUntil { get; init; }

            [JsonPropertyName("settings")] public IEnumerable<EServiceSettings> Settings { get; init; }
        }

        /// <summary>
        /// Mirrors LicenceFeatureEntry but keys on a management functionality instead of an
        /// endpoint functionality. It also uses a HashSet, so duplicate platforms collapse.
        /// </summary>
        public class LocalLicencePackageFeature
        {
            [JsonPropertyName("managementFunctionality")]
            public EManagementFunctionality ManagementFunctionality { get; set; }

            [JsonPropertyName("supportedPlatforms")]
            public HashSet<EDevicePlatform> SupportedPlatforms { get; set; }

            [JsonPropertyName("parameters")] public Dictionary<string, string> Parameters { get; set; }
        }

        /// <summary>
        /// Full plan definition shared by several backup kinds. The Jira-related, Git-related and
        /// asset-related groups of members sit side by side, and nothing here clears the ones that
        /// do not apply.
        /// </summary>
        public class Plan
        {
            [JsonPropertyName("id")] public Guid Id { get; set; }

            [JsonPropertyName("name")] public string Name { get; set; } = "";

            /// <summary>
            /// Only Name and the arrays with an empty initializer are guaranteed non-null when
            /// missing from the JSON. The other arrays, such as IssuesIds and Rules, stay null when
            /// absent.
            /// </summary>
            [JsonPropertyName("planErrors")] public object[] PlanErrors { get; set; } = [];

            [JsonPropertyName("isActive")] public bool IsActive { get; set; }

            [JsonPropertyName("type")] public EPlanType Type { get; set; }

            [JsonPropertyName("backupType")] public EBackupType BackupType { get; set; }

            [JsonPropertyName("storage")] public PlanStorage Storage { get; set; }

            [JsonPropertyName("workerId")] public Guid WorkerId { get; set; }

            [JsonPropertyName("schedule")] public PlanSchedule Schedule { get; set; }

            [JsonPropertyName("advancedOptions")] public Dictionary<string, string> AdvancedOptions { get; set; }

            [JsonPropertyName("compressionSettings")]
            public PlanCompressionSettings CompressionSettings { get; set; }

            [JsonPropertyName("encryptionSettings")]
            public PlanEncryptionSettings EncryptionSettings { get; set; }

            [JsonPropertyName("customActions")] public PlanCustomActions CustomActions { get; set; }

            [JsonPropertyName("notificationSettings")]
            public PlanNotificationSettings NotificationSettings { get; set; }

            [JsonPropertyName("organizationId")] public Guid OrganizationId { get; set; }

            [JsonPropertyName("creationDate")] public long CreationDate { get; set; }

            [JsonPropertyName("lastModificationDate")]
            public long LastModificationDate { get; set; }

            [JsonPropertyName("isCorrect")] public bool IsCorrect { get; set; }

            [JsonPropertyName("loadedDependencies")]
            public bool LoadedDependencies { get; set; }

            /// <summary>
            /// These flags duplicate the asset and automation flags declared on Plan itself. Both
            /// sets are serialized separately, and nothing keeps them in sync.
            /// </summary>
            [JsonPropertyName("organizationProperties")]
            public PlanOrganizationProperties OrganizationProperties { get; set; }

            [JsonPropertyName("projectsIds")] public Guid[] ProjectsIds { get; set; } = [];

            [JsonPropertyName("issuesIds")] public Guid[] IssuesIds { get; set; }

            [JsonPropertyName("rules")] public PlanRule[] Rules { get; set; }

            [JsonPropertyName("isAssetBackupEnabled")]
            public bool IsAssetBackupEnabled { get; set; }

            [JsonPropertyName("isAssetActivityBackupEnabled")]
            public bool IsAssetActivityBackupEnabled { get; set; }

            [JsonPropertyName("isAutomationsBackupEnabled")]
            public bool IsAutomationsBackupEnabled { get; set; }

            [JsonPropertyName("granularMetadataToIgnore")]
            public object[] GranularMetadataToIgnore { get; set; } = [];

            [JsonPropertyName("ignoreCorruptedAttachments")]
            public bool IgnoreCorruptedAttachments { get; set; }

            [JsonPropertyName("resourceKindsToIgnore")]
            public object[] ResourceKindsToIgnore { get; set; }

            [JsonPropertyName("skipXMLBackup")] public bool SkipXMLBackup { get; set; }

            [JsonPropertyName("jiraBackupMode")] public EJiraBackupMode JiraBackupMode { get; set; }

            [JsonPropertyName("repositoriesIds")] public Guid[] RepositoriesIds { get; set; }

            [JsonPropertyName("excludedRepositoriesIds")]
            public Guid[] ExcludedRepositoriesIds { get; set; }

            [JsonPropertyName("activeExcludedRepositoriesIds")]
            public Guid[] ActiveExcludedRepositoriesIds { get; set; }

            /// <summary>
            /// Stored as a plain int rather than an enum, so any integer from the payload is
            /// accepted unchanged.
            /// </summary>
            [JsonPropertyName("gitChoiceMode")] public int GitChoiceMode { get; set; }

            [JsonPropertyName("includeMetadata")] public bool IncludeMetadata { get; set; }

            [JsonPropertyName("useExtraCredentials")]
            public bool UseExtraCredentials { get; set; }

            /// <summary>
            /// Typed as object, so even a value shaped like PlanGranularBackupRuleChoice arrives as
            /// a raw JsonElement and is not bound to that class.
            /// </summary>
            [JsonPropertyName("ruleChoice")] public object RuleChoice { get; set; }

            [JsonPropertyName("areMainCredentialsExcluded")]
            public bool AreMainCredentialsExcluded { get; set; }

            [JsonPropertyName("additionalCredentials")]
            public object[] AdditionalCredentials { get; set; } = [];
        }

        /// <summary>
        /// Each action is untyped and passed through as raw JSON. An action absent from the payload
        /// stays null.
        /// </summary>
        public class PlanCustomActions
        {
            [JsonPropertyName("preTaskAction")] public object PreTaskAction { get; set; }
            [JsonPropertyName("postTaskAction")] public object PostTaskAction { get; set; }
            [JsonPropertyName("postSnapshotAction")] public object PostSnapshotAction { get; set; }
        }

        /// <summary>
        /// Codec and Level are bare integers that are not checked against any range. HasKey is
        /// stored separately from KeyId, so the two can disagree.
        /// </summary>
        public class PlanEncryptionSettings
        {
            [JsonPropertyName("codec")] public int Codec { get; set; }
            [JsonPropertyName("level")] public int Level { get; set; }
            [JsonPropertyName("keyId")] public string KeyId { get; set; }
            [JsonPropertyName("engineKeyId")] public string EngineKeyId { get; set; }
            [JsonPropertyName("keyName")] public string KeyName { get; set; }
            [JsonPropertyName("hasKey")] public bool HasKey { get; set; }
        }

        /// <summary>
        /// Holds a flag and a rule list. The Rules array starts empty, so a missing "rules"
        /// property yields zero rules rather than null.
        /// </summary>
        public class PlanGranularBackupRuleChoice
        {
            [JsonPropertyName("meetAllRules")] public bool MeetAllRules { get; set; }
            [JsonPropertyName("rules")] public object[] Rules { get; set; } = [];
        }

        /// <summary>
        /// Organization-level switches for asset, automation and granular backup. Each defaults to
        /// false when missing, so an old payload without a flag reads as disabled.
        /// </summary>
        public class PlanOrganizationProperties
        {
            [JsonPropertyName("isAssetBackupEnabled")]
            public bool IsAssetBackupEnabled { get; set; }

            [JsonPropertyName("isAssetActivityBackupEnabled")]
            public bool IsAssetActivityBackupEnabled { get; set; }

            [JsonPropertyName("isAutomationsBackupEnabled")]
            public bool IsAutomationsBackupEnabled { get; set; }

            [JsonPropertyName("isGranularConfigurationBackupEnabled")]
            public bool IsGranularConfigurationBackupEnabled { get; set; }

            [JsonPropertyName("isGranularProjectsBackupEnabled")]
            public bool IsGranularProjectsBackupEnabled { get; set; }

            [JsonPropertyName("isIssuesExclusionEnabled")]
            public bool IsIssuesExclusionEnabled { get; set; }
        }
    }
}
