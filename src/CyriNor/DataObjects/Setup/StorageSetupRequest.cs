/*
 * Storage setup body: a RAID level as a plain integer and an optional list of devices.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Setup;

public class StorageSetupRequest
{
    [JsonPropertyName("raidLevel")]
    public int RaidLevel { get; set; }

    [JsonPropertyName("devices")]
    public IEnumerable<string>? Devices { get; set; }
}
