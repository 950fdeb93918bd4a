using CyriNor.DataObjects.Network;
using CyriNor.DataObjects.Setup;
using HostDefinition.Cluster;
using HostDefinition.Networking;

namespace GarbeTix.Helpers;

/// <summary>
/// Conversions between the node's host objects and the client's data objects.
/// </summary>
public static class Extensions
{
    /// <summary>
    /// The client's stages carry the node's names and numbers; only a node with no stage reached
    /// reads as Empty, which starts the installer at the working mode.
    /// </summary>
    public static ENodeStatus ToNodeStatus(this ENodeConfigurationStatus status)
    {
        return status == ENodeConfigurationStatus.Unknown ? ENodeStatus.Empty : (ENodeStatus)status;
    }

    public static ENetworkAccessStatus ToNetworkAccessStatus(this EClusterNodeStatus status)
    {
        return status switch
        {
            EClusterNodeStatus.Online => ENetworkAccessStatus.Connected,
            EClusterNodeStatus.Offline => ENetworkAccessStatus.Disconnected,
            _ => ENetworkAccessStatus.Unknown
        };
    }

    public static NetworkAdapter ToNetworkAdapter(this NetworkDevice device)
    {
        return new NetworkAdapter
        {
            Id = device.Id,
            Name = device.Name,
            Type = device.Type == EDeviceType.Ethernet ? ENetworkDeviceType.Ethernet : ENetworkDeviceType.Unknown,
            PhysicalAddress = device.MacAddress,
            Configuration = device.Configuration is null
                ? null
                : new NetworkAdapterConfiguration
                {
                    UseDynamicalIpV4 = device.Configuration.UseDynamicalIpV4,
                    UseDynamicalIpV6 = device.Configuration.UseDynamicalIpV6,
                    Nameservers = device.Configuration.Nameservers?.ToList() ?? [],
                    Addresses = device.Configuration.Addresses?.Select(a => new IPNetworkAddress
                    {
                        Address = a.Address,
                        Mask = a.Netmask
                    }).ToList() ?? [],
                    Routes = device.Configuration.Routes?.Select(r => new IpRoute
                    {
                        Destination = new IPNetworkAddress
                        {
                            Address = r.Destination.Address,
                            Mask = r.Destination.Netmask
                        },
                        Gateway = r.Gateway
                    }).ToList() ?? []
                }
        };
    }

    /// <summary>
    /// Writes the adapter's addressing onto the device and returns it. Name, type and physical
    /// address belong to the hardware and stay; search domains and route metrics, which the
    /// adapter does not carry, are kept from the device.
    /// </summary>
    public static NetworkDevice UpdateDevice(this NetworkAdapter adapter, NetworkDevice device)
    {
        if (adapter.Configuration is null)
            return device;

        var current = device.Configuration;
        device.Configuration = new NetworkConfiguration
        {
            UseDynamicalIpV4 = adapter.Configuration.UseDynamicalIpV4,
            UseDynamicalIpV6 = adapter.Configuration.UseDynamicalIpV6,
            Nameservers = adapter.Configuration.Nameservers.ToList(),
            Domains = current?.Domains ?? [],
            Addresses = adapter.Configuration.Addresses.Select(a => new NetworkAddress
            {
                Address = a.Address,
                Netmask = a.Mask
            }).ToList(),
            Routes = adapter.Configuration.Routes.Select(r => new NetworkRoute
            {
                Destination = new NetworkAddress
                {
                    Address = r.Destination.Address,
                    Netmask = r.Destination.Mask
                },
                Gateway = r.Gateway,
                Metric = current?.Routes?.FirstOrDefault(c => c.Destination.Address.Equals(r.Destination.Address))?.Metric ?? 0
            }).ToList()
        };

        return device;
    }
}
