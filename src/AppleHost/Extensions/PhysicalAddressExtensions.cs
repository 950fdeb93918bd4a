/*
 * Builds a Guid from a hardware address's bytes, zero-padding them to 16 bytes or truncating
 * longer ones.
 */
using System.Net.NetworkInformation;

namespace AppleHost.Extensions;

public static class PhysicalAddressExtensions {
    public static Guid ToGuid(this PhysicalAddress address) {
        var buffer = new byte[16];
        var bytes = address.GetAddressBytes();
        Array.Copy(bytes, buffer, Math.Min(bytes.Length, buffer.Length));
        return new Guid(buffer);
    }
}
