/*
 * Holds one physical store's device identifier, deserialized from JSON and empty by default.
 */
using System.Text.Json.Serialization;

namespace AppleHost.ApfsDiskObjects {
    public class ApfsPhysicalStoreObject {
        [JsonPropertyName("DeviceIdentifier")]
        public string DeviceIdentifier { get; set; } = string.Empty;
    }
}
