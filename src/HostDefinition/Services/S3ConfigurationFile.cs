/*
 * Bucket access settings stored as JSON with snake_case names such as access_key and bucket_name.
 */
using System.Text.Json.Serialization;

namespace HostDefinition.Services;

public class S3ConfigurationFile
{
    [JsonPropertyName("access_key")] public string AccessKeyId { get; set; } = string.Empty;

    [JsonPropertyName("secret_access_key")]
    public string SecretAccessKey { get; set; } = string.Empty;

    [JsonPropertyName("bucket_name")] public string BucketName { get; set; } = string.Empty;
}
