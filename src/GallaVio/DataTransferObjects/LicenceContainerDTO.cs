/*
 * Maps a licence and its quantity from JSON, filling the generic licence container with the
 * licence DTO types.
 */
using System.Text.Json.Serialization;
using GallaVio.Licences;

namespace GallaVio.DataTransferObjects
{
    public class LicenceContainerDTO : ILicenceContainer<LicenceDTO, LicenceFeatureContainerDTO, LicenceFeatureDTO>
    {
        [JsonPropertyName("licence")]
        public LicenceDTO Licence { get; set; } = null!;

        [JsonPropertyName("quantity")]
        public int Quantity { get; set; }
    }
}
