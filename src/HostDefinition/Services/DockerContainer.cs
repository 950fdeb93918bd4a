/*
 * Container settings for a service, stored with short JSON property names. IServiceProvider maps
 * the docker type discriminator to this class, so a service's Configuration can deserialize into
 * it. Service.ValidateAsync calls ValidateAsync here for Container services.
 */
using System.Text.Json.Serialization;

namespace HostDefinition.Services;

public class DockerContainer : IServiceProvider
{
    /// <summary>
    /// JSON names differ from the property names here, e.g. Description is read and written as
    /// desc.
    /// </summary>
    [JsonPropertyName("desc")] public string Description { get; set; } = string.Empty;

    [JsonPropertyName("img")] public string Image { get; set; } = string.Empty;

    [JsonPropertyName("cmd")] public string Command { get; set; } = string.Empty;

    [JsonPropertyName("args")] public string[] Arguments { get; set; } = Array.Empty<string>();

    [JsonPropertyName("ports")] public string[] Ports { get; set; } = Array.Empty<string>();

    [JsonPropertyName("vols")] public string[] Volumes { get; set; } = Array.Empty<string>();

    [JsonPropertyName("mounts")] public Dictionary<string, string> VolumeMounts { get; set; } = new();

    [JsonPropertyName("env")] public Dictionary<string, string> EnvironmentVariables { get; set; } = new();

    [JsonPropertyName("env_files")] public string[] EnvironmentVariablesFiles { get; set; } = Array.Empty<string>();

    [JsonPropertyName("post_run_action")] public string? PostRunAction { get; set; }

    [JsonPropertyName("custom_ip_address")]
    public string? CustomIpAddress { get; set; }

    [JsonPropertyName("hosts")] public Dictionary<string, string>? Hosts { get; set; }

    /// <summary>
    /// Completes synchronously and returns true only when Image has non-whitespace text; every
    /// other field may be empty.
    /// </summary>
    public Task<bool> ValidateAsync()
    {
        return Task.FromResult(!string.IsNullOrWhiteSpace(Image));
    }
}
