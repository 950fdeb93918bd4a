/*
 * Extends Volume with a RAID level and mirror and stripe counts, serialized as integer JSON fields
 * with the inherited ones.
 */
using System.Text.Json.Serialization;
using CyriNor.DataObjects;
using CyriNor.DataObjects.Storage;

namespace CyriNor.DataObjects.Storage;

public class VolumeExtended : Volume
{
    [JsonPropertyName("raidLevel")]
    public int RaidLevel { get; set; }

    [JsonPropertyName("mirrors")]
    public int Mirrors { get; set; }

    [JsonPropertyName("stripes")]
    public int Stripes { get; set; }
}
