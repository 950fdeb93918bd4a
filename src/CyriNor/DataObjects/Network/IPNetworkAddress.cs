/*
 * An IP address with an integer mask, written to JSON as "address" and "mask"; the address goes
 * through JsonIPSerializationConverter.
 */
using System.Net;
using System.Text.Json.Serialization;
using CyriNor.Helpers;

namespace CyriNor.DataObjects.Network;

public class IPNetworkAddress
{
    [JsonPropertyName("mask")]
    public int Mask { get; set; }

    /// <summary>
    /// Starts as IPAddress.None, so a new instance never holds a null address.
    /// </summary>
    [JsonConverter(typeof(JsonIPSerializationConverter))]
    [JsonPropertyName("address")]
    public IPAddress Address { get; set; } = IPAddress.None;
}
