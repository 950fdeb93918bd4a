/*
 * Builds NetworkDevice objects from two sources: the interfaces the running system reports through
 * NetworkInterface, and the YAML files in the directory given to the constructor. GetSystemDevices
 * keeps only Ethernet and wireless interfaces whose names lack a forbidden prefix, and fills in
 * addresses and default routes from live IP properties. Its LINQ query is deferred, so the
 * interfaces are read again each time the result is enumerated. GetConfiguredDevices deserializes
 * each *.yaml file in parallel and passes every ethernet and bond entry to the
 * convertAdapterConfiguration overloads, collecting the results in one locked list. The bond
 * overload reuses the base conversion and then adds the bonding mode.
 */
using HostDefinition.Networking;
using HostDefinition.Networking.Extensions;
using LinuxHost.Extensions;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    public class ConfigurationReader
    {
        /// <summary>
        /// Diretório onde estão as configurações
        /// </summary>
        private readonly DirectoryInfo _directory;
        /// <summary>
        /// Serializador/desserializador para conteúdos em YAML
        /// </summary>
        private readonly IDeserializer _deserializer = new DeserializerBuilder().IgnoreUnmatchedProperties().Build();

        public ConfigurationReader(string path)
        {
            // A null path throws ArgumentNullException and an empty one throws ArgumentException,
            // but a whitespace-only path gets past this check.
            ArgumentException.ThrowIfNullOrEmpty(path, nameof(path));

            // CreateDirectory makes the directory if it is missing and succeeds if it already
            // exists, so later GetFiles calls have a real directory to list.
            _directory = Directory.CreateDirectory(path); 
        }

        /// <summary>
        /// Get devices from system with all properties set
        /// </summary>
        /// <returns>The devices that are currently active in system</returns>
        public IEnumerable<NetworkDevice> GetSystemDevices()
            => NetworkInterface.GetAllNetworkInterfaces()
                .Where(x => x.NetworkInterfaceType.Equals(NetworkInterfaceType.Ethernet) || x.NetworkInterfaceType.Equals(NetworkInterfaceType.Wireless80211)) // is ethernet or wireless
                .Where(x => !Constants.ForbiddenNetworkDeviceNamePrefixes.Any(y => x.Name.StartsWith(y))) // is not one of the forbidden names
                .Select(x =>
                {
                    // MacAddress writes each byte as two lowercase hex digits joined by colons, so
                    // bytes 0x0A, 0xFF give "0a:ff"; an interface with no physical address gives
                    // an empty string.
                    var device = new NetworkDevice()
                    {
                        Id = x.GetPhysicalAddress().ToGuid(),
                        Description = x.Description,
                        Name = x.Name,
                        MacAddress = string.Join(":", x.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2"))),
                        Type = x.NetworkInterfaceType.ToEDeviceType(),
                        Status = x.OperationalStatus
                    };

                    // The format fills {0} with the interface name, for example
                    // "/sys/class/net/wlan0/wireless". If that sysfs directory exists, the device
                    // is marked Wi-Fi whatever type .NET reported.
                    if (Directory.Exists(string.Format(WirelessNetworkDeviceDirectoryPattern, x.Name)))
                    {
                        device.Type = EDeviceType.Wifi;
                    }

                    var deviceConfiguration = new NetworkConfiguration();

                    // Addresses stays null when the interface has no unicast address, because the
                    // ??= creates the list only on the first address. Netmask holds the prefix
                    // length, e.g. 24 for a /24 address.
                    foreach (var address in x.GetIPProperties().UnicastAddresses)
                    {
                        deviceConfiguration
                            .Addresses ??= new List<NetworkAddress>();
                        deviceConfiguration
                            .Addresses.Add(new NetworkAddress()
                            {
                                Address = address.Address,
                                Netmask = address.PrefixLength
                            });
                    }

                    // Each gateway becomes a route to the all-zero destination with a fixed metric
                    // of 1. Routes stays null when there is no gateway.
                    foreach (var gateway in x.GetIPProperties().GatewayAddresses)
                    {
                        deviceConfiguration
                            .Routes ??= new List<NetworkRoute>();
                        deviceConfiguration
                            .Routes
                            .Add(new NetworkRoute()
                            {
                                Gateway = gateway.Address,
                                Metric = 1,
                                Destination = new NetworkAddress() { Address = IPAddress.Any, Netmask = IPAddress.Any.ToNetmask() }
                            });
                    }

                    device.Configuration = deviceConfiguration;
                    return device;
                });

        /// <summary>
        /// Lê os arquivos de configurações e retorna dispositivos ativos e inativos
        /// </summary>
        /// <returns>Conjunto de dispositivos configurados</returns>
        public IEnumerable<NetworkDevice> GetConfiguredDevices()
        {
            // Parallel workers share this list, so every Add is done under a lock on it. The final
            // order follows thread scheduling, not file order.
            List<NetworkDevice> devices = new List<NetworkDevice>();
            // Each YAML file is read and deserialized in parallel. A file that fails to
            // deserialize is logged and skipped, like one that fails to convert.
            Parallel.ForEach(_directory.GetFiles("*.yaml"), (file) =>
            {
                try
                {
                    // The whole file is read into memory. Unknown YAML keys are ignored because
                    // the deserializer was built with IgnoreUnmatchedProperties. A missing network
                    // section throws here and is caught below.
                    var deserialized = _deserializer.Deserialize<TopLevel>(File.ReadAllText(file.FullName));
                    // A file without an ethernet section is treated as having none.
                    foreach (var (name, adapter) in deserialized.Network.EthernetNetworks ?? new Dictionary<string, NetworkNodeBase>())
                    {
                        // The adapter is typed as NetworkNodeBase, so the base overload runs and
                        // the device keeps the Ethernet type.
                        var dev = convertAdapterConfiguration(name, adapter);
                        lock (devices)
                            devices.Add(dev);
                    }

                    // An exception here, such as an unsupported bond mode, skips the rest of this
                    // file. Devices already added from it stay in the list.
                    foreach (var (name, bonded) in deserialized.Network.BondedNetworks ?? new Dictionary<string, NetworkNodeBond>())
                    {
                        // Resolves to the NetworkNodeBond overload, which sets the bonding type
                        // and mode.
                        var dev = convertAdapterConfiguration(name, bonded);
                        lock (devices)
                            devices.Add(dev);
                    }
                }
                catch (Exception e) { _logger.Error(e, "Unable to parse network configuration"); }
            });

            // Read only after Parallel.ForEach has returned, so no worker is still writing.
            // Entries with the same name in different files are not merged.
            return devices;
        }

        /// <summary>
        /// Transforma um objeto yaml em um NetworkDevice
        /// </summary>
        /// <param name="name">Nome do dispositivo</param>
        /// <param name="adapter">Dados do dispositivo</param>
        private static NetworkDevice convertAdapterConfiguration(string name, NetworkNodeBase adapter)
        {
            return new NetworkDevice()
            {
                Description = name,
                Name = name,
                MacAddress = string.Empty,
                Status = OperationalStatus.Down,
                Type = EDeviceType.Ethernet,
                Configuration = new NetworkConfiguration()
                {
                    UseDynamicalIpV4 = adapter.UseDhcpVersion4,
                    UseDynamicalIpV6 = adapter.UseDhcpVersion6,
                    Addresses = (adapter.Addresses ?? new List<string>())
                        .Select(a => { return NetworkAddress.TryParse(a, out var na) ? na : null; })
                        .Where(a => a != null)
                        .ToList(),
                    Domains = (adapter.NameServers?.SearchDomains ?? new List<string>())
                        .Select(domain => domain.Trim())
                        .Where(domain => !string.IsNullOrWhiteSpace(domain))
                        .ToList(),
                    Nameservers = (adapter.NameServers?.Addresses ?? new List<string>())
                        .Select(nameserver => nameserver.Trim())
                        .Where(nameserver => !string.IsNullOrWhiteSpace(nameserver))
                        .ToList(),
                    Routes = (adapter.Routes ?? new List<RouteNode>())
                        .Select(route =>
                        {
                            // A route is dropped if either its destination or its gateway fails to
                            // parse.
                            if (!NetworkAddress.TryParse(route.TargetNetwork, out var destAddress))
                                return null;
                            if (!IPAddress.TryParse(route.Gateway, out var gateway))
                                return null;

                            // A route with no priority gets metric 100.
                            return new NetworkRoute()
                            {
                                Destination = destAddress,
                                Gateway = gateway,
                                Metric = route.Priority ?? 100
                            };
                        })
                        .Where(route => route != null)
                        .ToList()
                }
            };
        }

        /// <summary>
        /// Transforma um objeto yaml em um NetworkDevice
        /// </summary>
        /// <param name="name">Nome do dispositivo</param>
        /// <param name="bonded">Dados do dispositivo</param>
        private static NetworkDevice convertAdapterConfiguration(string name, NetworkNodeBond bonded)
        {
            // The cast selects the NetworkNodeBase overload. Passing bonded uncast would resolve
            // to this same method again.
            var networkDevice = convertAdapterConfiguration(name, (NetworkNodeBase)bonded);
            // Replaces the Ethernet type set by the base conversion.
            networkDevice.Type = EDeviceType.Bonding;
            // Matching is exact and case-sensitive: a missing or empty mode becomes round robin,
            // and "Active-Backup" or any other unlisted text throws InvalidEnumArgumentException.
            // GetConfiguredDevices catches that and skips the rest of the file.
            networkDevice.Bonding = new NetworkBonding()
            {
                Mode = bonded.Parameters?.Mode switch
                {
                    "active-backup" => EBondingMode.ActiveBackup,
                    "balance-rr" or "" or null => EBondingMode.RoundRobin,
                    "balance-xor" => EBondingMode.BalanceXor,
                    "broadcast" => EBondingMode.Broadcast,
                    "802.3ad" => EBondingMode.DynamicLinkAggregation,
                    "balance-tlb" => EBondingMode.TransmitLoadBalancing,
                    "balance-alb" => EBondingMode.AdaptiveLoadBalancing,
                    _ => throw new InvalidEnumArgumentException("Bonding mode is not supported."),
                }
            };
            return networkDevice;
        }

        /// <summary>
        /// Static, so one logger is shared by every reader and by all parallel workers.
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private const string WirelessNetworkDeviceDirectoryPattern = "/sys/class/net/{0}/wireless";
    }
}
