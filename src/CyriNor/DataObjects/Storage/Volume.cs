/*
 * Volume in JSON form: name, device path, capacity and used space as longs, and its mount points.
 * The strings and the list default to empty, not null.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Storage;

public class Volume
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("path")]
    public string Path { get; set; } = string.Empty;

    [JsonPropertyName("capacity")]
    public long Capacity { get; set; }

    [JsonPropertyName("usedSpace")]
    public long UsedSpace { get; set; }

    [JsonPropertyName("mountPoints")]
    public List<string> MountPoints { get; set; } = new();
}
