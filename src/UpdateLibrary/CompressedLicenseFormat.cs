/*
 * Serializable bundle of a cloud account, its licence package and an activation key; all three
 * must be set when an instance is created.
 */
using System.Text.Json.Serialization;
using GallaVio.DataTransferObjects;

namespace UpdateLibrary;

public class CompressedLicenseFormat
{
    [JsonPropertyName("account")] public required CloudAccountInfoDTO Account { get; set; }

    [JsonPropertyName("package")] public required LicencePackageDtoV2 LicensePackage { get; set; }

    [JsonPropertyName("activationKey")] public required string ActivationKey { get; set; }
}
