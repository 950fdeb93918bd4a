 /*
  * Turns a host network device description into Netplan-style YAML, and sorts .NET adapter kinds
  * into the host's device types. ToYaml builds one network node from the device's optional
  * configuration. It places that node in a fresh tree keyed by the device name and serializes the
  * tree with YamlDotNet, so only Ethernet devices yield text. ToEDeviceType is a standalone
  * mapping that shares no state with ToYaml.
  */
 using System.Diagnostics.CodeAnalysis;
 using System.Net.NetworkInformation;
 using HostDefinition.Networking;
 using LinuxHost.NetplanConfiguration;
 using NLog;
 using YamlDotNet.Serialization;
 
 namespace LinuxHost.Extensions;
 
 [SuppressMessage("ReSharper", "CheckNamespace")]
 public static class NetworkDeviceExtensions
 {
     private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
 
     public static string? ToYaml(this NetworkDevice device)
     {
         // No naming convention or other options are set on the builder, so the emitted key names
         // come from the node types alone.
         var serializer = new SerializerBuilder().Build();
 
         NetworkNodeBase? network;
         // The device type alone decides the outcome: a node, a null result, or an exception.
         switch (device.Type)
         {
              case EDeviceType.Ethernet:
                  network = new NetworkNodeBase
                  {
                     UseDhcpVersion4 = device.Configuration?.UseDynamicalIpV4 ?? false,
                     UseDhcpVersion6 = device.Configuration?.UseDynamicalIpV6 ?? false,
                     Addresses = device.Configuration?.Addresses?.Where(ip => !ip.Address.IsIPv6LinkLocal).Select(a => $"{a.Address}/{a.Netmask}").ToList() ?? new List<string>(),
                     Routes = device.Configuration?.Routes?.Select(r => new RouteNode
                     {
                         Gateway = r.Gateway.ToString(),
                         Priority = r.Metric,
                         TargetNetwork = $"{r.Destination.Address}/{r.Destination.Netmask}"
                     }).ToList() ?? new List<RouteNode>(),
                     NameServers = new NameserversNode
                     {
                         Addresses = device.Configuration?.Nameservers ?? new List<string>(),
                         SearchDomains = device.Configuration?.Domains ?? new List<string>()
                     }
                 };
                 break;
             case EDeviceType.Wifi:
                 // Wireless adapters produce no YAML; callers must handle a null result.
                 return null;
             default:
                 // Any other device type, including Virtual, throws, so only Ethernet devices
                 // reach the serializer.
                 throw new ArgumentOutOfRangeException();
         }
 
         
         // Only the ethernets map is created, because only the Ethernet case reaches this point.
         var topLevel = new TopLevel
         {
             Network = new NetworkTree
             {
                 EthernetNetworks = new Dictionary<string, NetworkNodeBase>()
             }
         };
         // The device name becomes the key under the ethernets map; a duplicate key would throw,
         // but each call builds a fresh dictionary with one entry.
         topLevel.Network.EthernetNetworks.Add(device.Name,network);
         
         // The result is a complete YAML document describing this single device.
         return serializer.Serialize(topLevel);
     }
 
     /// <summary>
     /// Maps every known adapter kind to Ethernet, Wireless or Virtual; Unknown, loopback, tunnels
     /// and dial-up kinds all count as Virtual.
     /// </summary>
     public static EDeviceType ToEDeviceType(this NetworkInterfaceType type)
     {
         switch (type)
         {
              // Unknown has its own case, apart from the grouped kinds below, but it returns the
              // same Virtual result.
              case NetworkInterfaceType.Unknown:
                  return EDeviceType.Virtual;
              case NetworkInterfaceType.Ethernet:
              case NetworkInterfaceType.Ethernet3Megabit:
              case NetworkInterfaceType.FastEthernetT:
              case NetworkInterfaceType.FastEthernetFx:
              case NetworkInterfaceType.GigabitEthernet:
                  return EDeviceType.Ethernet;
              // Wireless80211 is the only kind that maps to Wifi, and ToYaml returns null for that
              // type.
              case NetworkInterfaceType.Wireless80211:
                  return EDeviceType.Wifi;
              case NetworkInterfaceType.TokenRing:
              case NetworkInterfaceType.Fddi:
              case NetworkInterfaceType.BasicIsdn:
              case NetworkInterfaceType.PrimaryIsdn:
              case NetworkInterfaceType.Ppp:
              case NetworkInterfaceType.Loopback:
              case NetworkInterfaceType.Slip:
              case NetworkInterfaceType.Atm:
              case NetworkInterfaceType.GenericModem:
              case NetworkInterfaceType.Isdn:
              case NetworkInterfaceType.AsymmetricDsl:
              case NetworkInterfaceType.RateAdaptDsl:
              case NetworkInterfaceType.SymmetricDsl:
              case NetworkInterfaceType.VeryHighSpeedDsl:
              case NetworkInterfaceType.IPOverAtm:
              case NetworkInterfaceType.Tunnel:
              case NetworkInterfaceType.MultiRateSymmetricDsl:
              case NetworkInterfaceType.HighPerformanceSerialBus:
              case NetworkInterfaceType.Wman:
              case NetworkInterfaceType.Wwanpp:
              case NetworkInterfaceType.Wwanpp2:
                  return EDeviceType.Virtual;
              default:
                  // Values outside the listed enum members throw instead of defaulting.
                  throw new ArgumentOutOfRangeException(nameof(type), type, null);
         }
     }
 }
