/*
 * Per-device IP settings: DHCP flags, static addresses, routes, DNS servers and search domains.
 * MergeWith folds another configuration into this one in place and returns this, so calls can be
 * chained.
 */
namespace HostDefinition.Networking;

public class NetworkConfiguration
{
    public bool UseDynamicalIpV4 { get; set; }

    public bool UseDynamicalIpV6 { get; set; }

    /// <summary>
    /// The lists start null; MergeWith creates any null list before adding to it.
    /// </summary>
    public List<NetworkAddress> Addresses { get; set; } = null!;

    public List<NetworkRoute> Routes { get; set; } = null!;

    public List<string> Nameservers { get; set; } = null!;

    public List<string> Domains { get; set; } = null!;

    public NetworkConfiguration MergeWith(NetworkConfiguration other)
    {
        if (other == null)
        {
            return this;
        }

        // Both flags always take the values from other, even when they are false.
        UseDynamicalIpV4 = other.UseDynamicalIpV4;
        UseDynamicalIpV6 = other.UseDynamicalIpV6;

        Addresses ??= new List<NetworkAddress>();
        foreach (var address in other.Addresses ?? new List<NetworkAddress>())
        {
            var existingAddress = Addresses.FirstOrDefault(a => a.Address.Equals(address.Address));
            if (existingAddress != null)
            {
                Addresses.Remove(existingAddress);
            }

            Addresses.Add(address);
        }

        Routes ??= new List<NetworkRoute>();
        foreach (var route in other.Routes ?? new List<NetworkRoute>())
        {
            // Routes are matched by destination IP only, ignoring prefix length, gateway and
            // metric.
            var existingRoute = Routes.FirstOrDefault(r => r.Destination.Address.Equals(route.Destination.Address));
            if (existingRoute != null)
            {
                Routes.Remove(existingRoute);
            }

            Routes.Add(route);
        }

        Domains ??= new List<string>();
        foreach (var searchDomain in other.Domains ?? new List<string>())
        {
            // Entries are trimmed, blanks dropped and exact duplicates skipped, so " a.lan " is
            // added once as "a.lan"; nameservers are handled the same way below.
            var domainName = searchDomain.Trim();
            if (!string.IsNullOrWhiteSpace(domainName) && !Domains.Contains(domainName))
            {
                Domains.Add(domainName);
            }
        }

        Nameservers ??= new List<string>();
        foreach (var nameserver in other.Nameservers ?? new List<string>())
        {
            var nameserverName = nameserver.Trim();
            if (!string.IsNullOrWhiteSpace(nameserverName) && !Nameservers.Contains(nameserverName))
            {
                Nameservers.Add(nameserverName);
            }
        }

        return this;
    }
}
