/*
 * Request to create a named volume group from device strings; Devices defaults to an empty list.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Storage;

public class CreateVolumeGroup
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("devices")]
    public List<string> Devices { get; set; } = new();
}
