/*
 * Defines the JSON form of a Git organization record and of the credential entries attached to it.
 * UIGitOrganization_OrganizationStructure combines identity and driver data with repository, group
 * and project counters, token and reauthorization state, and the plans bound to the organization.
 * UIGitCredentials describes each additional credential. Plans is the only property that starts
 * with a value, an empty array, so it is non-null when its key is absent, while the other
 * reference-typed properties are null in that case.
 */
using System.Text.Json.Serialization;
using GallaVio.Encrypter;
using ObraTix.GitOrganization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Represents a Git organization as returned from management service.
    /// </summary>
    public class UIGitOrganization_OrganizationStructure
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("driver")]
        public EGitDriver Driver { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }

        [JsonPropertyName("apiUrl")]
        public string ApiUrl { get; set; }

        [JsonPropertyName("isReadOnly")]
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// The repository, group and project counters are independent integers taken as sent; none
        /// of them is computed from the others.
        /// </summary>
        [JsonPropertyName("protectedRepositories")]
        public int ProtectedRepositories { get; set; }

        [JsonPropertyName("totalRepositories")]
        public int TotalRepositories { get; set; }

        [JsonPropertyName("missingLicences")]
        public int MissingLicences { get; set; }

        [JsonPropertyName("removedRepositories")]
        public int RemovedRepositories { get; set; }

        /// <summary>
        /// DefaultWorkerId is a plain Guid, so an absent value reads as Guid.Empty.
        /// </summary>
        [JsonPropertyName("defaultWorkerId")]
        public Guid DefaultWorkerId { get; set; }

        [JsonPropertyName("isCreatedByMarketplace")]
        public bool IsCreatedByMarketplace { get; set; }

        [JsonPropertyName("synchronizationInProgress")]
        public bool SynchronizationInProgress { get; set; }

        [JsonPropertyName("totalGroups")]
        public int TotalGroups { get; set; }

        [JsonPropertyName("removedGroups")]
        public int RemovedGroups { get; set; }

        [JsonPropertyName("additionalCredentials")]
        public UIGitCredentials[] AdditionalCredentials { get; set; }

        [JsonPropertyName("isTokenInvalid")]
        public bool IsTokenInvalid { get; set; }

        [JsonPropertyName("isDeletingInProgress")]
        public bool IsDeletingInProgress { get; set; }

        [JsonPropertyName("groupProtectionEnabled")]
        public bool GroupProtectionEnabled { get; set; }

        [JsonPropertyName("totalProjects")]
        public int TotalProjects { get; set; }

        [JsonPropertyName("removedProjects")]
        public int RemovedProjects { get; set; }

        [JsonPropertyName("protectedProjects")]
        public int ProtectedProjects { get; set; }

        /// <summary>
        /// TokenExpirationTime is nullable, so a missing or null value stays distinct from zero;
        /// its unit is not fixed here.
        /// </summary>
        [JsonPropertyName("tokenExpirationTime")]
        public long? TokenExpirationTime { get; set; }

        [JsonPropertyName("authorizationMethod")]
        public EGitCloudAuthorizationMethod AuthorizationMethod { get; set; }

        /// <summary>
        /// AppPasswordCredentials, InvalidTokenOrganizations and ReauthorizationDetails are
        /// untyped, so System.Text.Json fills them with JsonElement values whose structure callers
        /// read themselves.
        /// </summary>
        [JsonPropertyName("appPasswordCredentials")]
        public object? AppPasswordCredentials { get; set; }

        [JsonPropertyName("invalidTokenOrganizations")]
        public object[] InvalidTokenOrganizations { get; set; }

        [JsonPropertyName("requiresReauthorization")]
        public bool RequiresReauthorization { get; set; }

        [JsonPropertyName("reauthorizationDetails")]
        public object? ReauthorizationDetails { get; set; }

        [JsonPropertyName("plans")]
        public IEnumerable<GitOrganizationPlanInfo> Plans { get; set; } = Array.Empty<GitOrganizationPlanInfo>();
    }

    /// <summary>
    /// Represents Git credentials information.
    /// </summary>
    public class UIGitCredentials
    {
        /// <summary>
        /// These properties lack JsonPropertyName, so their JSON keys follow the property names and
        /// the naming policy of the serializer options; with default options, matching on read is
        /// case-sensitive.
        /// </summary>
        public Guid Id { get; set; }
        public EGitCloudAuthorizationMethod Type { get; set; }
        public string Name { get; set; }
        public Guid PasswordId { get; set; }
        public bool AreExpired { get; set; }
    }
}
