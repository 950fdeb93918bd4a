/*
 * Holds one adapter's settings for JSON: DHCP flags for IPv4 and IPv6, name servers, static
 * addresses and routes. All three lists start empty, not null.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Network;

public class NetworkAdapterConfiguration
{
    [JsonPropertyName("dhcp4")]
    public bool UseDynamicalIpV4 { get; set; }

    [JsonPropertyName("dhcp6")]
    public bool UseDynamicalIpV6 { get; set; }

    /// <summary>
    /// Name servers stay plain strings, unlike the typed IPAddress values used in addresses and
    /// routes.
    /// </summary>
    [JsonPropertyName("nameservers")]
    public List<string> Nameservers { get; set; } = new();

    [JsonPropertyName("addresses")]
    public List<IPNetworkAddress> Addresses { get; set; } = new();

    [JsonPropertyName("routes")]
    public List<IpRoute> Routes { get; set; } = new();
}
