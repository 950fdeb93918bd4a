/*
 * Holds one APFS volume deserialized from JSON, with keys mapped by attribute and Uuid read from
 * APFSVolumeUUID.
 */
using System.Text.Json.Serialization;

namespace AppleHost.ApfsDiskObjects {
    public class ApfsVolumeObject {
        [JsonPropertyName("APFSVolumeUUID")]
        public string Uuid { get; set; } = string.Empty;

        [JsonPropertyName("Name")]
        public string Name { get; set; } = string.Empty;

        [JsonPropertyName("DeviceIdentifier")]
        public string DeviceIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// MountPoint is nullable yet starts empty, so a JSON null gives null while a missing key
        /// keeps the empty string.
        /// </summary>
        [JsonPropertyName("MountPoint")]
        public string? MountPoint { get; set; } = string.Empty;

        [JsonPropertyName("CapacityInUse")]
        public long CapacityInUse { get; set; }

        [JsonPropertyName("FileSystemType")]
        public string? FileSystemType { get; set; }
    }
}
