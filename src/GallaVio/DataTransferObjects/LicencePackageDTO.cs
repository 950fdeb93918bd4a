/*
 * JSON shape of a licence package, covering its licence containers, package feature containers,
 * type, validity bounds, infrastructure, flags and timestamps. It closes every generic parameter
 * of ILicencePackage with a concrete DTO type, so each nested licence, feature and container is
 * itself a DTO. The validity bounds and timestamps are plain longs, and the type does not fix
 * their unit.
 */
using System;
using System.Text.Json.Serialization;
using GallaVio.Licences;
using GallaVio.Licences.Enum;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageDTO : ILicencePackage<LicenceDTO, LicenceFeatureDTO, LicencePackageFeatureDTO, LicenceContainerDTO, LicenceFeatureContainerDTO, LicencePackageFeatureContainerDTO>
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Declared as IEnumerable to match the interface's covariant members, and a JSON array
        /// deserializes into it.
        /// </summary>
        [JsonPropertyName("licences")]
        public IEnumerable<LicenceContainerDTO> Licences { get; set; } = null!;

        [JsonPropertyName("packageFeatures")]
        public IEnumerable<LicencePackageFeatureContainerDTO> PackageFeatures { get; set; } = null!;

        [JsonPropertyName("packageType")]
        public ELicencePackageType PackageType { get; set; }

        /// <summary>
        /// ValidFrom and ValidTo together bound the validity window, with both values kept as
        /// longs.
        /// </summary>
        [JsonPropertyName("validFrom")]
        public long ValidFrom { get; set; }

        [JsonPropertyName("validTo")]
        public long ValidTo { get; set; }

        [JsonPropertyName("versionStamp")]
        public string VersionStamp { get; set; } = null!;

        [JsonPropertyName("infrastructureId")]
        public Guid InfrastructureId { get; set; }

        [JsonPropertyName("isNFR")]
        public bool IsNFR { get; set; }

        [JsonPropertyName("isBlocked")]
        public bool IsBlocked { get; set; }

        [JsonPropertyName("creationTimestamp")]
        public long CreationTimestamp { get; set; }

        [JsonPropertyName("modificationTimestamp")]
        public long ModificationTimestamp { get; set; }

        /// <summary>
        /// Settings is not part of ILicencePackage and exists only on this DTO and its subclasses.
        /// </summary>
        [JsonPropertyName("settings")]
        public IEnumerable<EServiceSettings> Settings { get; set; } = null!;
    }
}
