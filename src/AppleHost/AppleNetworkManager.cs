/*
 * Keeps an in-memory, lock-guarded list of network devices, seeded by merging the devices the
 * system reports with those the reader lists as configured, and lets callers read, add, replace
 * and remove entries. Edits stay in memory until CommitAsync or SaveAsync writes every device as
 * an indented JSON file into a temporary or a persistent directory. Either call then pushes IPv4,
 * DNS and search-domain settings to the matching macOS network services through networksetup.
 * RollbackAsync rebuilds the list from the reader and reapplies it, which discards edits that were
 * never committed.
 */
using System.Text.Json;
using AppleHost.NetworkConfiguration;
using HostDefinition.Cluster;
using HostDefinition.Networking;

namespace AppleHost;

public class AppleNetworkManager : INetworkManager
{
    private readonly AppleNode _node;
    private readonly NetworkServiceReader _reader;
    /// <summary>
    /// Every method reads or writes this list under a lock on the list itself, and readers get
    /// snapshots rather than the live list.
    /// </summary>
    private readonly List<NetworkDevice> _devices = [];

    public AppleNetworkManager(AppleNode node)
    {
        _node = node;
        _reader = new NetworkServiceReader(node);
        // The list is filled once at construction, so a new manager already reflects the reader's
        // system and configured devices before any call.
        loadConfiguration();
    }

    public Task<IEnumerable<NetworkDevice>> GetNetworkDevicesAsync(CancellationToken cancellationToken = default)
    {
        // A copy is returned, so callers enumerating it later do not race the shared list.
        lock (_devices) return Task.FromResult<IEnumerable<NetworkDevice>>(_devices.ToList());
    }

    public Task<NetworkDevice> GetNetworkDeviceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Yields null when no device has the id; Update and Delete turn that null into an
        // InvalidOperationException.
        lock (_devices) return Task.FromResult(_devices.FirstOrDefault(x => x.Id == id));
    }

    public Task<NetworkDevice> CreateNetworkDeviceAsync(EDeviceType type, CancellationToken cancellationToken = default)
    {
        // Only Id, Type, Description and empty configuration and bonding objects are set; Name,
        // which saving and applying both key on, is left unset here.
        NetworkDevice device = new()
        {
            Id = Guid.NewGuid(),
            Type = type,
            Description = $"Device {type}",
            Configuration = new HostDefinition.Networking.NetworkConfiguration(),
            Bonding = new NetworkBonding()
        };

        lock (_devices) _devices.Add(device);

        return Task.FromResult(device);
    }

    public async Task<NetworkDevice> UpdateNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device, nameof(device));

        var current = await GetNetworkDeviceAsync(device.Id, cancellationToken);
        if (current is null)
            throw new InvalidOperationException($"Device with id '{device.Id}' does not exist");
        // Only the device type is guarded; any other field may change.
        if (current.Type != device.Type) throw new InvalidOperationException($"Device type cannot be changed for '{device.Id}'");

        lock (_devices)
        {
            // Replacing removes the stored instance and appends the new one, so an updated device
            // moves to the end of the list.
            _devices.Remove(current);
            _devices.Add(device);
        }

        return device;
    }

    public async Task DeleteNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device, nameof(device));

        var current = await GetNetworkDeviceAsync(device.Id, cancellationToken);
        if (current is null)
            throw new InvalidOperationException($"Device with id '{device.Id}' does not exist");

        lock (_devices) _devices.Remove(current);
    }

    public async Task CommitAsync(CancellationToken cancellationToken = default)
    {
        // Commit persists to the temporary directory and Save to the persistent one; both then
        // apply the same in-memory state.
        await saveConfigurationAsync(Constants.NetworkTemporaryConfigurationDirectoryPath, cancellationToken);
        await applyConfigurationAsync(cancellationToken);
    }

    public async Task RollbackAsync(CancellationToken cancellationToken = default)
    {
        loadConfiguration();
        await applyConfigurationAsync(cancellationToken);
    }

    public async Task SaveAsync(CancellationToken cancellationToken = default)
    {
        await saveConfigurationAsync(Constants.NetworkConfigurationDirectoryPath, cancellationToken);
        await applyConfigurationAsync(cancellationToken);
    }

    public void Dispose()
    {
        // noop
    }

    private void loadConfiguration()
    {
        var systemDevices = _reader.GetSystemDevices().ToList();
        var configured = _reader.GetConfiguredDevices().ToList();

        // Configured devices are matched to system devices by Name. A match keeps the system entry
        // but takes bonding, description and type from the configured one and merges its
        // configuration in. Configured devices with no system match are appended.
        foreach (var nd in configured)
        {
            var existing = systemDevices.FirstOrDefault(x => x.Name == nd.Name);
            if (existing is null)
            {
                systemDevices.Add(nd);
            }
            else
            {
                existing.Bonding = nd.Bonding;
                existing.Description = nd.Description;
                existing.Type = nd.Type;
                existing.Configuration ??= new HostDefinition.Networking.NetworkConfiguration();
                existing.Configuration.MergeWith(nd.Configuration);
            }
        }

        lock (_devices)
        {
            // The whole list is replaced rather than merged, which is what lets RollbackAsync drop
            // in-memory edits.
            _devices.Clear();
            _devices.AddRange(systemDevices);
        }
    }

    private async Task saveConfigurationAsync(string path, CancellationToken cancellationToken)
    {
        // CreateDirectory also creates the directory when it is absent. Existing JSON files are
        // deleted first, so a device removed since the last save leaves no stale file behind.
        var files = Directory.CreateDirectory(path).GetFiles("*.json");
        foreach (var file in files) file.Delete();

        NetworkDevice[] activeConfiguration;
        lock (_devices) activeConfiguration = _devices.ToArray();

        foreach (var device in activeConfiguration)
        {
            // Each device gets one file named after its Name, so two devices sharing a Name end up
            // in the same file and the later one wins.
            var file = Path.Combine(path, $"{device.Name}.json");
            var content = JsonSerializer.Serialize(device, new JsonSerializerOptions { WriteIndented = true });
            await File.WriteAllTextAsync(file, content, cancellationToken);
        }
    }

    private async Task applyConfigurationAsync(CancellationToken cancellationToken)
    {
        var serviceMap = await _reader.GetDeviceToServiceMapAsync();
        NetworkDevice[] devices;
        lock (_devices) devices = _devices.ToArray();

        foreach (var device in devices)
        {
            // Devices the reader maps to no network service are skipped entirely.
            if (!serviceMap.TryGetValue(device.Name, out var serviceName)) continue;

            // IPv4
            if (device.Configuration is not null)
            {
                // DHCP takes precedence, and static addresses are ignored while it is on.
                // Otherwise only the first address and the first route's gateway are used.
                if (device.Configuration.UseDynamicalIpV4)
                {
                    await _node.ExecuteAsync($"networksetup -setdhcp {escapeShellArg(serviceName)}");
                }
                else if (device.Configuration.Addresses?.Count > 0)
                {
                    var addr = device.Configuration.Addresses[0];
                    var gateway = device.Configuration.Routes?.FirstOrDefault()?.Gateway?.ToString() ?? string.Empty;
                    // macOS networksetup expects: networksetup -setmanual <service> <IP> <Mask> <Router>;
                    // the prefix length is turned into a dotted mask (24 -> 255.255.255.0).
                    var mask = new System.Net.IPAddress(BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(addr.Netmask == 0 ? 0 : -1 << (32 - addr.Netmask))));
                    await _node.ExecuteAsync($"networksetup -setmanual {escapeShellArg(serviceName)} {addr.Address} {mask} {gateway}");
                }

                // DNS
                if (device.Configuration.Nameservers?.Count > 0)
                {
                    // Each server and domain is quoted separately so they reach networksetup as
                    // distinct arguments; DNS and domains are set whether or not DHCP is used.
                    var nameservers = string.Join(" ", device.Configuration.Nameservers.Select(escapeShellArg));
                    await _node.ExecuteAsync($"networksetup -setdnsservers {escapeShellArg(serviceName)} {nameservers}");
                }

                // Domains
                if (device.Configuration.Domains?.Count > 0)
                {
                    var domains = string.Join(" ", device.Configuration.Domains.Select(escapeShellArg));
                    await _node.ExecuteAsync($"networksetup -setsearchdomains {escapeShellArg(serviceName)} {domains}");
                }
            }
        }
    }

    /// <summary>
    /// Wraps the value in single quotes and turns each embedded quote into '\'' so the shell closes
    /// the quote, inserts a literal quote and reopens it. For example, it's becomes 'it'\''s', and
    /// null becomes ''.
    /// </summary>
    private static string escapeShellArg(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
}
