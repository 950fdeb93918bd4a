/*
 * Pairs an AuthInfoDTO user with a licence id, serialized under the JSON names user and licenseId.
 */
using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    public class AuthInfoWithLicenceIdDTO
    {
        [JsonPropertyName("user")]
        public AuthInfoDTO User { get; set; } = null!;

        [JsonPropertyName("licenseId")]
        public string LicenseId { get; set; } = null!;
    }
}
