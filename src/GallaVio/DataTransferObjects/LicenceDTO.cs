/*
 * Implements ILicence over the DTO container and feature types, so code written against the
 * interface can take this wire form. The reference properties start as null! and stay null when
 * absent from the JSON. Platforms is a HashSet, so duplicate platform entries collapse to one.
 */
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// Wire form of a licence with its features.
    /// </summary>
    public class LicenceDTO : ILicence<LicenceFeatureContainerDTO, LicenceFeatureDTO>
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("versionStamp")]
        public string VersionStamp { get; set; } = null!;

        [JsonPropertyName("name")]
        public string Name { get; set; } = null!;

        [JsonPropertyName("platforms")]
        public HashSet<EDevicePlatform> Platforms { get; set; } = null!;

        [JsonPropertyName("features")]
        public IEnumerable<LicenceFeatureContainerDTO> Features { get; set; } = null!;

        [JsonPropertyName("licenceType")]
        public ELicenceType LicenceType { get; set; }
    }
}
