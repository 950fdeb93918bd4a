/*
 * A route to a destination network through a gateway IP; both start non-null on a new instance.
 */
using System.Net;
using System.Text.Json.Serialization;
using CyriNor.Helpers;

namespace CyriNor.DataObjects.Network;

public class IpRoute
{
    [JsonPropertyName("destination")]
    public IPNetworkAddress Destination { get; set; } = new IPNetworkAddress();

    /// <summary>
    /// Uses the same IP converter as IPNetworkAddress.Address.
    /// </summary>
    [JsonConverter(typeof(JsonIPSerializationConverter))]
    [JsonPropertyName("gateway")]
    public IPAddress Gateway { get; set; } = IPAddress.None;
}
