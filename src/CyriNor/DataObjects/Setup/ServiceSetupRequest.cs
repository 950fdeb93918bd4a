/*
 * Request carrying a license key, serialized under "license_key".
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Setup;

public class ServiceSetupRequest
{
    [JsonPropertyName("license_key")]
    public string LicenseKey { get; set; } = string.Empty;
}
