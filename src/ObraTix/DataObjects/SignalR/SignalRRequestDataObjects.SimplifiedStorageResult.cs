/*
 * Describes storage entries exchanged as JSON: a base type with identity, type, status, capacity
 * and data-size fields, and a derived type that adds immutability and ransomware-proof flags. When
 * System.Text.Json serializes a derived instance through the base type, it writes only the base
 * properties.
 */
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Represents a simplified storage result as returned from management service.
    /// </summary>
    public class UISimplifiedStorageWithoutPropertiesResult
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("location")]
        public string Location { get; set; }

        [JsonPropertyName("storageType")]
        public EBusinessStorageType StorageType { get; set; }

        [JsonPropertyName("status")]
        public EStorageStatus Status { get; set; }

        [JsonPropertyName("statusInfo")]
        public List<EStorageStatusInfo> StatusInfo { get; set; }

        /// <summary>
        /// Capacity, UsedBytes, ReadDataSize and StoredDataSize are long so that large sizes fit;
        /// nothing here checks that usage stays within capacity.
        /// </summary>
        [JsonPropertyName("capacity")]
        public long Capacity { get; set; }

        [JsonPropertyName("usedBytes")]
        public long UsedBytes { get; set; }

        [JsonPropertyName("readDataSize")]
        public long ReadDataSize { get; set; }

        [JsonPropertyName("storedDataSize")]
        public long StoredDataSize { get; set; }

        [JsonPropertyName("isReplicationTarget")]
        public bool IsReplicationTarget { get; set; }

        /// <summary>
        /// StorageProtection is typed object?, so it deserializes to a JsonElement, or stays null
        /// when the key is absent or sent as null.
        /// </summary>
        [JsonPropertyName("storageProtection")]
        public object? StorageProtection { get; set; }

        [JsonPropertyName("replicationOnly")]
        public bool ReplicationOnly { get; set; }
    }

    /// <summary>
    /// Represents a simplified storage result with immutability fields.
    /// </summary>
    public class UIGetManySimplifiedStorageResult : UISimplifiedStorageWithoutPropertiesResult
    {
        [JsonPropertyName("immutableStorage")]
        public EImmutabilityStatus ImmutableStorage { get; set; }

        [JsonPropertyName("isRansomwareProof")]
        public bool IsRansomwareProof { get; set; }
    }
}
