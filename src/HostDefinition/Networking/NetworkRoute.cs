using System.Net;
using System.Text.Json.Serialization;
using HostDefinition.Networking.Converters;

namespace HostDefinition.Networking;

/// <summary>
/// A route to a destination prefix through a gateway with a metric.
/// </summary>
public class NetworkRoute
{
    public const string DefaultRoute = "default";

    public NetworkAddress Destination { get; set; } = new();

    [JsonConverter(typeof(JsonIPAddressConverter))]
    public IPAddress Gateway { get; set; } = IPAddress.None;

    public int Metric { get; set; }
}
