/*
 * Holds an address with its prefix length and parses CIDR text into it. TryParse reports bad input
 * by returning false, and Parse wraps it to throw instead.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Serialization;
using HostDefinition.Networking.Converters;

namespace HostDefinition.Networking;

public class NetworkAddress
{
    [JsonConverter(typeof(JsonIPAddressConverter))]
    public IPAddress Address { get; set; } = IPAddress.None;

    public int Netmask { get; set; }

    public static bool TryParse(string input, out NetworkAddress address)
    {
        // Assigned before any check, so on failure callers still get an instance with Address None
        // and Netmask 0.
        address = new NetworkAddress();

        if (string.IsNullOrWhiteSpace(input))
        {
            return false;
        }

        if (input == "default")
        {
            input = "0.0.0.0/0";
        }

        var parts = input.Split('/');
        if (parts.Length != 2)
        {
            return false;
        }

        if (!IPAddress.TryParse(parts[0], out var ip))
        {
            return false;
        }

        if (!int.TryParse(parts[1], out var netmask))
        {
            return false;
        }

        // IPv4 allows 0 to 32, IPv6 allows 0 to 128.
        var maxNetmask = ip.AddressFamily == AddressFamily.InterNetwork ? 32 : 128;
        if (netmask < 0 || netmask > maxNetmask)
        {
            return false;
        }

        address.Address = ip;
        address.Netmask = netmask;
        return true;
    }

    /// <summary>
    /// Returns true or throws ArgumentException; it never returns false.
    /// </summary>
    public static bool Parse(string input, out NetworkAddress address)
    {
        if (TryParse(input, out address))
        {
            return true;
        }

        throw new ArgumentException("Invalid network address", nameof(input));
    }
}
