/*
 * Holds storage protection flags for JSON; retention mode and versioning status are raw integers,
 * and absent keys read as false or zero.
 */
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Represents connected storage protection settings.
    /// </summary>
    public class PlanStorageProtection
    {
        [JsonPropertyName("objectLockEnabled")]
        public bool ObjectLockEnabled { get; set; }

        [JsonPropertyName("retentionMode")]
        public int RetentionMode { get; set; }

        [JsonPropertyName("versioningStatus")]
        public int VersioningStatus { get; set; }
    }
}
