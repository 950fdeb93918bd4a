/*
 * Pairs a LicencePackageFeatureDTO with string parameters and implements IPackageFeatureContainer,
 * which fills the TPackageFeatureContainer slot of ILicencePackage.
 */
using System.Text.Json.Serialization;
using GallaVio.Licences;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageFeatureContainerDTO : IPackageFeatureContainer<LicencePackageFeatureDTO>
    {
        [JsonPropertyName("packageFeature")]
        public LicencePackageFeatureDTO PackageFeature { get; set; } = null!;

        [JsonPropertyName("parameters")]
        public Dictionary<string, string> Parameters { get; set; } = null!;
    }
}
