/*
 * Holds one disk's description deserialized from JSON: identifiers, size, media and vendor
 * details, SMART status and removability flags.
 */
using System.Text.Json.Serialization;

namespace AppleHost.ApfsDiskObjects {
    public class DiskInfoObject {
        [JsonPropertyName("DeviceIdentifier")]
        public string DeviceIdentifier { get; set; } = string.Empty;

        [JsonPropertyName("DeviceNode")]
        public string DeviceNode { get; set; } = string.Empty;

        [JsonPropertyName("DiskSize")]
        public long DiskSize { get; set; }

        [JsonPropertyName("MediaName")]
        public string? MediaName { get; set; }

        [JsonPropertyName("MediaType")]
        public string? MediaType { get; set; }

        [JsonPropertyName("VendorInfo")]
        public string? VendorInfo { get; set; }

        [JsonPropertyName("ModelInfo")]
        public string? ModelInfo { get; set; }

        /// <summary>
        /// RegistryName reads the JSON key IORegistryEntryName, so a rename of the property keeps
        /// the mapping.
        /// </summary>
        [JsonPropertyName("IORegistryEntryName")]
        public string? RegistryName { get; set; }

        /// <summary>
        /// IoKitSize and BlockSize are nullable, so a missing key stays null rather than zero,
        /// unlike DiskSize.
        /// </summary>
        [JsonPropertyName("IOKitSize")]
        public long? IoKitSize { get; set; }

        [JsonPropertyName("DeviceBlockSize")]
        public long? BlockSize { get; set; }

        [JsonPropertyName("SMARTStatus")]
        public string? SmartStatus { get; set; }

        /// <summary>
        /// These three flags default to false when their keys are absent, so a missing key reads
        /// the same as an explicit false.
        /// </summary>
        [JsonPropertyName("RemovableMedia")]
        public bool RemovableMedia { get; set; }

        [JsonPropertyName("RemovableMediaOrExternalDevice")]
        public bool RemovableOrExternal { get; set; }

        [JsonPropertyName("Ejectable")]
        public bool Ejectable { get; set; }
    }
}
