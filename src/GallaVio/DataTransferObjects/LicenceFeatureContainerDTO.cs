/*
 * Pairs a LicenceFeatureDTO with string parameters and implements ILicenceFeatureContainer, so it
 * can fill the TLicenceFeatureContainer slot of the licence interfaces.
 */
using System.Text.Json.Serialization;
using GallaVio.Licences;

namespace GallaVio.DataTransferObjects
{
    public class LicenceFeatureContainerDTO : ILicenceFeatureContainer<LicenceFeatureDTO>
    {
        [JsonPropertyName("licenceFeature")]
        public LicenceFeatureDTO LicenceFeature { get; set; } = null!;

        [JsonPropertyName("parameters")]
        public Dictionary<string, string> Parameters { get; set; } = null!;
    }
}
