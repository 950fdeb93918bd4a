/*
 * Describes one storage device: its path, capacity, and flags for initialization, SMART health and
 * hot removal, each under a camelCase JSON name.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Storage;

public class StorageDevice
{
    [JsonPropertyName("path")]
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// A long, so capacities above int.MaxValue still fit.
    /// </summary>
    [JsonPropertyName("capacity")]
    public long Capacity { get; set; }

    [JsonPropertyName("isInitialized")]
    public bool IsInitialized { get; set; }

    [JsonPropertyName("smartOk")]
    public bool SmartOk { get; set; }

    [JsonPropertyName("isHotRemovable")]
    public bool IsHotRemovable { get; set; }
}
