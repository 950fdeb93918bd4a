/*
 * Keeps network devices in a list that the constructor and RollbackAsync fill by merging the
 * detected system devices with the configured ones, matched by name. Create, update and delete
 * change only that list. Nothing reaches disk until CommitAsync or SaveAsync rewrites one YAML
 * file per device into a directory and runs netplan apply. Every read and write of the list takes
 * a lock on the list itself.
 */
using HostDefinition.Networking;
using LinuxHost.Extensions;
using LinuxHost.NetplanConfiguration;

namespace LinuxHost;

/// <summary>
/// Keeps an in-memory working copy of network devices; Commit applies it from /run/netplan until reboot,
/// Save writes it to /etc/netplan, Rollback drops the uncommitted copy and the temporary files.
/// </summary>
public class NetplanManager : INetworkManager
{
    private readonly LinuxNode _node;
    private readonly ConfigurationReader _reader;
    /// <summary>
    /// The working copy, also used as the lock object; readers get a new list, but the devices in
    /// it are the same objects.
    /// </summary>
    private readonly List<NetworkDevice> _devices = [];

    public NetplanManager(LinuxNode node)
    {
        _node = node;
        // Loads and rollbacks read this directory, so they see saved state rather than committed
        // temporary files.
        _reader = new ConfigurationReader(Constants.NetplanConfigurationDirectoryPath);
        loadConfiguration();
    }

    public Task<IEnumerable<NetworkDevice>> GetNetworkDevicesAsync(CancellationToken cancellationToken = default)
    {
        lock (_devices) return Task.FromResult<IEnumerable<NetworkDevice>>(_devices.ToList());
    }

    public Task<NetworkDevice> GetNetworkDeviceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // An unknown id gives null, which the callers check for.
        lock (_devices) return Task.FromResult(_devices.FirstOrDefault(x => x.Id == id)!);
    }

    public Task<NetworkDevice> CreateNetworkDeviceAsync(EDeviceType type, CancellationToken cancellationToken = default)
    {
        // Exists only in memory until the next Commit or Save writes it out.
        NetworkDevice device = new()
        {
            Id = Guid.NewGuid(),
            Type = type,
            Description = $"Device {type}",
            Configuration = new NetworkConfiguration(),
            Bonding = new NetworkBonding()
        };

        lock (_devices) _devices.Add(device);

        return Task.FromResult(device);
    }

    public async Task<NetworkDevice> UpdateNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);

        // The id must exist and the type must match; the replacement is appended, so the device
        // moves to the end of the list.
        var current = await GetNetworkDeviceAsync(device.Id, cancellationToken)
                      ?? throw new InvalidOperationException($"Device with id '{device.Id}' does not exist");
        if (current.Type != device.Type)
            throw new InvalidOperationException($"Device type cannot be changed for '{device.Id}'");

        lock (_devices)
        {
            _devices.Remove(current);
            _devices.Add(device);
        }

        return device;
    }

    public async Task DeleteNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(device);

        var current = await GetNetworkDeviceAsync(device.Id, cancellationToken)
                      ?? throw new InvalidOperationException($"Device with id '{device.Id}' does not exist");

        // Its YAML file goes away at the next Commit or Save, because saving deletes every
        // existing YAML file first.
        lock (_devices) _devices.Remove(current);
    }

    public async Task CommitAsync(CancellationToken cancellationToken = default)
    {
        await saveConfigurationAsync(Constants.NetplanTemporaryConfigurationDirectoryPath, cancellationToken);
        await _node.ExecuteAsync("netplan", "apply", cancellationToken);
    }

    /// <summary>
    /// Files in /run/netplan shadow those in /etc/netplan, so they are removed before the saved
    /// configuration is loaded and applied again.
    /// </summary>
    public async Task RollbackAsync(CancellationToken cancellationToken = default)
    {
        // CreateDirectory returns the existing directory or makes it, so GetFiles does not fail
        // when the temporary directory is absent.
        foreach (var file in Directory.CreateDirectory(Constants.NetplanTemporaryConfigurationDirectoryPath).GetFiles("*.yaml"))
            file.Delete();

        // Reloading replaces the working copy, which discards every uncommitted change.
        loadConfiguration();
        await _node.ExecuteAsync("netplan", "apply", cancellationToken);
    }

    public async Task SaveAsync(CancellationToken cancellationToken = default)
    {
        await saveConfigurationAsync(Constants.NetplanConfigurationDirectoryPath, cancellationToken);
        await _node.ExecuteAsync("netplan", "apply", cancellationToken);
    }

    public void Dispose()
    {
        // noop
    }

    private void loadConfiguration()
    {
        // For example, detected eth0 and eth1 plus configured eth0 and bond0 give eth0 (merged),
        // eth1 and bond0.
        var systemDevices = _reader.GetSystemDevices().ToList();

        foreach (var configured in _reader.GetConfiguredDevices())
        {
            var existing = systemDevices.FirstOrDefault(x => x.Name == configured.Name);
            if (existing is null)
            {
                systemDevices.Add(configured);
            }
            else
            {
                existing.Bonding = configured.Bonding;
                existing.Type = configured.Type;
                existing.Description = configured.Description;
                // Gives the merge a target when the detected device has no configuration.
                existing.Configuration ??= new NetworkConfiguration();
                existing.Configuration.MergeWith(configured.Configuration!);
            }
        }

        // The list is swapped under one lock, so a reader sees either the old or the new set,
        // never a mix.
        lock (_devices)
        {
            _devices.Clear();
            _devices.AddRange(systemDevices);
        }
    }

    /// <summary>
    /// One YAML file per device; devices without YAML (wireless) are skipped and older files removed.
    /// </summary>
    private async Task saveConfigurationAsync(string path, CancellationToken cancellationToken)
    {
        // Clearing first keeps deleted or renamed devices from leaving stale files behind.
        foreach (var file in Directory.CreateDirectory(path).GetFiles("*.yaml"))
            file.Delete();

        NetworkDevice[] devices;
        // C# does not allow await inside a lock, so the files are written from a snapshot.
        lock (_devices) devices = _devices.ToArray();

        foreach (var device in devices)
        {
            var yaml = device.ToYaml();
            // A device that yields no YAML gets no file.
            if (yaml is null)
                continue;

            await File.WriteAllTextAsync(Path.Combine(path, $"{device.Name}.yaml"), yaml, cancellationToken);
        }
    }
}
