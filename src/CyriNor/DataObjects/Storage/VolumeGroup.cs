/*
 * Volume group in JSON form with id, name, capacity and physical disk strings; PhysicalDisks
 * defaults to an empty list.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Storage;

public class VolumeGroup
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("capacity")]
    public long Capacity { get; set; }

    [JsonPropertyName("physicalDisks")]
    public IEnumerable<string> PhysicalDisks { get; set; } = new List<string>();
}
