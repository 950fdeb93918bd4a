/*
 * Reports the Mac's network devices in three independent ways. Live Ethernet and Wi-Fi interfaces
 * come from .NET's NetworkInterface API. Saved device definitions are read back from JSON files in
 * a directory. A device-to-service map is parsed from networksetup output run through the node.
 * The readers share only the node and directory path fixed in the constructor, so they can be
 * called in any order.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.RegularExpressions;
using AppleHost.Extensions;
using HostDefinition.Networking;
using HostDefinition.Networking.Extensions;
using NLog;

namespace AppleHost.NetworkConfiguration;

/// <summary>
/// Reads the network devices of the Mac and the device files that AppleNetworkManager saves
/// (one JSON-serialized NetworkDevice per file).
/// </summary>
public class NetworkServiceReader
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly AppleNode _node;
    private readonly string _path;

    /// <summary>
    /// path defaults to the configured directory. A directory that does not exist is not an error:
    /// GetConfiguredDevices then returns an empty list.
    /// </summary>
    public NetworkServiceReader(AppleNode node, string path = Constants.NetworkConfigurationDirectoryPath)
    {
        _node = node;
        _path = path;
    }

    /// <summary>
    /// Active Ethernet and Wi-Fi interfaces, without the forbidden name prefixes.
    /// </summary>
    public IEnumerable<NetworkDevice> GetSystemDevices()
        => NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
            .Where(x => !Constants.ForbiddenNetworkDeviceNamePrefixes.Any(y => x.Name.StartsWith(y)))
            .Select(x =>
            {
                // Built inside a deferred Select, so each interface gets a fresh configuration
                // every time the sequence is enumerated.
                var configuration = new HostDefinition.Networking.NetworkConfiguration();
                foreach (var address in x.GetIPProperties().UnicastAddresses)
                {
                    // Addresses and Routes stay null, not empty, when the interface has no unicast
                    // address or no gateway, so readers must allow for null.
                    configuration.Addresses ??= new List<NetworkAddress>();
                    configuration.Addresses.Add(new NetworkAddress { Address = address.Address, Netmask = address.IPv4Mask.ToNetmask() });
                }

                foreach (var gateway in x.GetIPProperties().GatewayAddresses)
                {
                    configuration.Routes ??= new List<NetworkRoute>();
                    // Each gateway becomes a default route: the destination is IPAddress.Any with
                    // the netmask derived from it, and the metric is fixed at 1.
                    configuration.Routes.Add(new NetworkRoute
                    {
                        Gateway = gateway.Address,
                        Metric = 1,
                        Destination = new NetworkAddress { Address = IPAddress.Any, Netmask = IPAddress.Any.ToNetmask() }
                    });
                }

                // MacAddress is the physical address as lowercase two-digit hex bytes joined by
                // colons, e.g. bytes 0A 1B give "0a:1b". Type is Wifi only for Wireless80211;
                // anything else that passed the filter is Ethernet.
                return new NetworkDevice
                {
                    Id = x.GetPhysicalAddress().ToGuid(),
                    Description = x.Description,
                    Name = x.Name,
                    MacAddress = string.Join(":", x.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2"))),
                    Type = x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? EDeviceType.Wifi : EDeviceType.Ethernet,
                    Status = x.OperationalStatus,
                    Configuration = configuration
                };
            });

    /// <summary>
    /// Devices from the saved JSON files; a file that does not parse is logged and skipped.
    /// </summary>
    public IEnumerable<NetworkDevice> GetConfiguredDevices()
    {
        var devices = new List<NetworkDevice>();
        // With no directory nothing has been saved yet, so the empty list is returned before
        // GetFiles could throw.
        if (!Directory.Exists(_path)) return devices;

        foreach (var file in Directory.GetFiles(_path, "*.json"))
        {
            try
            {
                // Each file is parsed on its own, so a bad file drops only its own device. A file
                // holding JSON null yields no device and logs nothing.
                var device = JsonSerializer.Deserialize<NetworkDevice>(File.ReadAllText(file));
                if (device is not null) devices.Add(device);
            }
            catch (Exception e) { _logger.Error(e, $"Unable to parse network configuration {file}"); }
        }

        return devices;
    }

    /// <summary>
    /// Maps each device name (en0) to the network service that networksetup takes (Ethernet, Wi-Fi).
    /// </summary>
    public async Task<Dictionary<string, string>> GetDeviceToServiceMapAsync()
    {
        // Output pairs: "(1) Wi-Fi" then "(Hardware Port: Wi-Fi, Device: en0)"; "(*)" marks a disabled service.
        var output = await _node.ExecuteAsync("networksetup -listnetworkserviceorder");
        var map = new Dictionary<string, string>();
        string? service = null;
        foreach (var line in output.Split('\n'))
        {
            // A header is "(n) Name" or "(*) Name". Group 2 keeps only the name, so a disabled
            // service maps the same way as an enabled one.
            var serviceMatch = Regex.Match(line, @"^\((\d+|\*)\)\s+(.+)$");
            if (serviceMatch.Success)
            {
                // Trim also removes the trailing carriage return that splitting on '\n' can leave.
                service = serviceMatch.Groups[2].Value.Trim();
                continue;
            }

            // The device name runs up to a comma, parenthesis or whitespace, so "Device: en0)"
            // captures en0. An empty value such as "Device: )" does not match and adds nothing.
            var deviceMatch = Regex.Match(line, @"Device:\s*([^,)\s]+)");
            // TryAdd keeps the first service seen if a device name appears twice.
            if (service is not null && deviceMatch.Success)
                map.TryAdd(deviceMatch.Groups[1].Value, service);
            // Cleared after every non-header line, so a device binds only to the header directly
            // above it. For example, "(1) Wi-Fi" followed by "(Hardware Port: Wi-Fi, Device: en0)"
            // maps en0 to Wi-Fi, but any line in between drops the pair.
            service = null;
        }

        return map;
    }
}
