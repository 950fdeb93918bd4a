/*
 * Network adapter in JSON form: id, name, device type, physical address as a string, and a
 * configuration that is null when absent.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Network;

public class NetworkAdapter
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    [JsonPropertyName("type")]
    public ENetworkDeviceType Type { get; set; }

    [JsonPropertyName("physicalAddress")]
    public string PhysicalAddress { get; set; } = string.Empty;

    [JsonPropertyName("configuration")]
    public NetworkAdapterConfiguration? Configuration { get; set; }
}
