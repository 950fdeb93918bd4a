/*
 * Volume creation body: name, RAID level as an integer, and the percentage of the group to
 * allocate.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Storage;

public class CreateVolumeRequest
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("raidLevel")]
    public int RaidLevel { get; set; }

    [JsonPropertyName("percentageAllocation")]
    public int PercentageAllocation { get; set; }
}
