/*
 * Holds one APFS container deserialized from JSON, with each key mapped by attribute; the lists
 * and non-nullable strings start empty, so a missing key leaves no null there.
 */
using System.Text.Json.Serialization;

namespace AppleHost.ApfsDiskObjects {
    public class ApfsContainerObject {
        [JsonPropertyName("ContainerReference")]
        public string ContainerReference { get; set; } = string.Empty;

        [JsonPropertyName("PhysicalStores")]
        public List<ApfsPhysicalStoreObject> PhysicalStores { get; set; } = new();

        [JsonPropertyName("Volumes")]
        public List<ApfsVolumeObject> Volumes { get; set; } = new();

        [JsonPropertyName("CapacityCeiling")]
        public long CapacityCeiling { get; set; }

        [JsonPropertyName("DesignatedPhysicalStore")]
        public string? DesignatedPhysicalStore { get; set; }

        /// <summary>
        /// The JSON key APFSContainerUUID is read into Uuid, so a rename of the property keeps the
        /// mapping.
        /// </summary>
        [JsonPropertyName("APFSContainerUUID")]
        public string Uuid { get; set; } = string.Empty;
    }
}
