/*
 * Formats addresses in CIDR notation and turns a dotted subnet mask into its prefix length.
 */
using System.Net;
using System.Net.Sockets;

namespace HostDefinition.Networking.Extensions;

public static class IPAddressExtensions
{
    /// <summary>
    /// No range check is needed here, since the prefix is computed from the mask.
    /// </summary>
    public static string ToCidr(this IPAddress address, IPAddress subnet)
    {
        return $"{address}/{ToNetmask(subnet)}";
    }

    public static string ToCidr(this IPAddress address, int subnet)
    {
        if (subnet < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(subnet), "Subnet mask must be greater than or equal to zero");
        }

        // The upper bound is 32 for IPv4 and 128 otherwise, so an IPv4 address with 33 throws.
        if (subnet > (address.AddressFamily == AddressFamily.InterNetwork ? 32 : 128))
        {
            throw new ArgumentOutOfRangeException(nameof(subnet),
                "Subnet mask must be less than or equal to the address family");
        }

        return $"{address}/{subnet}";
    }

    public static int ToNetmask(this IPAddress address)
    {
        return address.GetAddressBytes()
            .Sum(b => Convert.ToString(b, 2).Count(c => c == '1'));
    }
}
