/*
 * Represents the local macOS machine as a cluster node, reading its hardware UUID, computer name
 * and serial number through shell commands on first use and caching them. Commands run through
 * ExecuteAsync, which starts zsh and returns standard output. The disk, network, service and user
 * managers receive this node at construction. A background loop started in the constructor first
 * evaluates the node's configuration stage, then pings a fixed address every minute to set Status
 * until the token is cancelled.
 */
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Text.Json;
using HostDefinition;
using HostDefinition.Cluster;
using HostDefinition.Networking;
using HostDefinition.Services;
using HostDefinition.Storage;
using HostDefinition.UserManagement;
using NLog;

namespace AppleHost;

public class AppleNode : IClusterNode
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// The monitor loop and the storage and service queries all observe this token.
    /// </summary>
    private readonly CancellationToken _cancellationToken;


    private Guid _id = Guid.Empty;
    public Guid Id
    {
        get
        {
            // Guid.Empty means not yet read. The first access blocks on the shell command, and
            // later accesses reuse the cached id.
            if (!_id.Equals(Guid.Empty)) return _id;

            try
            {
                // Empty or non-UUID output fails TryParse and raises HostException. The when
                // filter lets that exception through unchanged and wraps any other failure.
                if (!Guid.TryParse(
                        ExecuteAsync("ioreg -rd1 -c IOPlatformExpertDevice | grep -w IOPlatformUUID | awk -F'\"' '{print $4}'")
                            .GetAwaiter()
                            .GetResult().Trim(), out _id))
                    throw new HostException("Unable to parse hardware UUID");
            }
            catch (Exception ex) when (ex is not HostException)
            {
                throw new HostException("Unable to read hardware UUID");
            }

            return _id;
        }
    }

    private string _name = string.Empty;
    public string Name
    {
        get
        {
            // An empty name counts as unread, so a name that reads back empty re-runs the command
            // on every access; output is trimmed of its trailing newline.
            if (!string.IsNullOrEmpty(_name)) return _name;

            try
            {
                _name = ExecuteAsync("scutil --get ComputerName").GetAwaiter().GetResult().Trim();
            }
            catch
            {
                throw new HostException("Unable to read computer name");
            }

            return _name;
        }
        set
        {
            try
            {
                // The three names are set in order, and each command must exit with 0. The cached
                // name is updated only after all three succeed, and any failure surfaces as
                // HostException.
                ExecuteAsync("scutil --set HostName " + escapeShellArg(value), checkExitCode: true).GetAwaiter().GetResult();
                ExecuteAsync("scutil --set LocalHostName " + escapeShellArg(value), checkExitCode: true).GetAwaiter().GetResult();
                ExecuteAsync("scutil --set ComputerName " + escapeShellArg(value), checkExitCode: true).GetAwaiter().GetResult();
                _name = value;
            }
            catch
            {
                throw new HostException("Unable to set computer name");
            }
        }
    }

    private string _serialNumber = string.Empty;
    public string SerialNumber
    {
        get
        {
            if (!string.IsNullOrEmpty(_serialNumber)) return _serialNumber;

            try
            {
                // Get hardware serial number from system
                _serialNumber = ExecuteAsync("ioreg -rd1 -c IOPlatformExpertDevice | grep -w IOPlatformSerialNumber | awk -F'\"' '{print $4}'").GetAwaiter().GetResult().Trim();
            }
            catch
            {
                throw new HostException("Unable to read serial number");
            }

            return _serialNumber;
        }
    }

    public Cluster Cluster { get; }
    public EClusterNodeStatus Status { get; private set; }

    private ENodeConfigurationStatus? _configurationStatus;
    /// <summary>
    /// Holds default(ENodeConfigurationStatus) until the monitor loop or RefreshNodeStatusAsync
    /// stores a first evaluation.
    /// </summary>
    public ENodeConfigurationStatus ConfigurationStatus => _configurationStatus ?? default;

    public EClusterRole Role { get; set; }

    public INetworkManager NetworkManager { get; }
    public IDiskManager DiskManager { get; }
    public IServiceManager ServiceManager { get; }

    public IUserManager UserManager { get; }
    public CancellationToken CancellationToken => _cancellationToken;

    public async Task RefreshNodeStatusAsync()
    {
        _configurationStatus = await evaluateNodeConfigurationStatus();
    }

    public Task RebootAsync()
    {
        return ExecuteAsync("shutdown -r now");
    }

    public Task PowerOffAsync()
    {
        return ExecuteAsync("shutdown -h now");
    }

    public Task<FileStream> GetFileAsync(string fileName)
        => Task.FromResult(File.OpenRead(fileName));

    /// <summary>
    /// The key is quoted for the shell; the raw output is returned untrimmed, trailing newline
    /// included.
    /// </summary>
    public Task<string> GetConfigurationAsync(string key) => ExecuteAsync("defaults read com.eldalin.node " + escapeShellArg(key));

    /// <summary>
    /// The value is written with -string, so it is always stored as a string type whatever it looks
    /// like.
    /// </summary>
    public Task SetConfigurationAsync(string key, string value) => ExecuteAsync("defaults write com.eldalin.node " + escapeShellArg(key) + " -string " + escapeShellArg(value));
    
    private static string escapeShellArg(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";

    /// <summary>
    /// Resolved binary paths for GetBinaryPathAsync, keyed by name; only successful lookups are
    /// stored.
    /// </summary>
    private readonly Dictionary<string, string> _binariesPaths = new();

    public AppleNode(CancellationToken cancellationToken = default)
    {
        // The managers are built before the token is stored and the monitor starts, so the
        // monitor's first evaluation can already query DiskManager and ServiceManager.
        DiskManager = new AppleDiskManager(this);
        NetworkManager = new AppleNetworkManager(this);
        ServiceManager = new ServiceManager(this);
        UserManager = new AppleUserManager(this);

        _cancellationToken = cancellationToken;
        _monitor = Task.Run(monitor, cancellationToken);
    }

    internal async Task<string> ExecuteAsync(string command, string? parameters = null, bool checkExitCode = false)
    {
        var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                FileName = "/bin/zsh",
                RedirectStandardOutput = true,
                UseShellExecute = false
            }
        };

        process.StartInfo.ArgumentList.Add("-c");
        // zsh -c receives the whole command line as one argument, so pipes, redirections and
        // quoting inside it are interpreted by zsh; parameters are appended after a single space.
        process.StartInfo.ArgumentList.Add(parameters == null ? command : command + " " + parameters);

        process.Start();

        // Standard output is read fully before waiting for exit so a full pipe cannot block the
        // child; stderr is not captured and the exit code is ignored unless checkExitCode is set.
        var output = await process.StandardOutput.ReadToEndAsync();
        await process.WaitForExitAsync();
        var exitCode = process.ExitCode;
        process.Close();

        if (checkExitCode && exitCode != 0)
            throw new HostException($"Command '{command} {parameters}' failed with exit code {exitCode}");

        return output;
    }

    internal async Task<T?> ExecuteAsync<T>(string command, string? parameters = null)
    {
        var result = await ExecuteAsync(command, parameters);

        try
        {
            // Blank output is treated as JSON null, giving null for reference or nullable types
            // instead of a parse error. Malformed output is logged with its command and raw text,
            // then rethrown.
            return JsonSerializer.Deserialize<T>(string.IsNullOrWhiteSpace(result) ? "null" : result);
        }
        catch
        {
            _logger.Error($"Unable to deserialize result of '{command} {parameters}'");
            _logger.Error(result);
            throw;
        }
    }

    internal async Task<string> GetBinaryPathAsync(string name)
    {
        if (_binariesPaths.TryGetValue(name, out var path)) return path;

        // zsh's which prints its not-found message to stdout, so only the exit code tells it apart.
        var result = await ExecuteAsync("which", name, checkExitCode: true);
        if (string.IsNullOrEmpty(result))
            throw new HostException("Unable to find binary " + name);

        // The trimmed path is cached, so later calls for the same name skip the shell; TryAdd
        // leaves any entry already present in place.
        _binariesPaths.TryAdd(name, result.Trim());

        return _binariesPaths[name];
    }

    private readonly Task _monitor;

    private async Task monitor()
    {
        // The configuration stage is evaluated once here; afterwards only RefreshNodeStatusAsync
        // updates it.
        _configurationStatus = await evaluateNodeConfigurationStatus();

        using var ping = new Ping();
        while (!_cancellationToken.IsCancellationRequested)
        {
            try
            {
                // A failed ping is logged, and Status keeps its previous value.
                Status = await evaluateNetworkConnectivity(ping);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to perform ping");
            }
            // Waiting on the token's handle rather than sleeping lets cancellation cut the
            // 60-second pause short, after which the loop condition exits.
            _cancellationToken.WaitHandle.WaitOne(60_000);
        }
    }

    private static async Task<EClusterNodeStatus> evaluateNetworkConnectivity(Ping ping)
    {
        // Any reply status other than Success, such as a timeout, counts as Offline; exceptions
        // thrown by the ping propagate to the caller.
        return (await ping.SendPingAsync("1.1.1.1")).Status switch
        {
            IPStatus.Success => EClusterNodeStatus.Online,
            _ => EClusterNodeStatus.Offline
        };
    }

    private async Task<bool> evaluateStorageExistence()
    {
        await foreach (var group in DiskManager.GetVirtualDiskGroupsAsync(_cancellationToken))
        {
            // Only the first group with the expected name is examined. The result is true only
            // when its expected volume exists and lists the expected mount point.
            if (group.Name != "eldalin-container") continue;
            var disk = group.VirtualDisks.FirstOrDefault(v => v.Name == "eldalin-volume");
            if (disk is null) return false;

            return disk.MountPoints.Contains("/mnt/storage");
        }

        return false;
    }

    /// <summary>
    /// Stages are checked from most to least advanced and the first match wins; any exception
    /// reports Unknown.
    /// </summary>
    private async Task<ENodeConfigurationStatus> evaluateNodeConfigurationStatus()
    {
        try
        {
            // Check marker file first (fastest, persists across reboot)
            if (File.Exists(Constants.InitializedMarkerPath))
                return ENodeConfigurationStatus.Finished;

            bool storageService = false, managementService = false, agentService = false;
            await foreach (var service in ServiceManager.GetServicesAsync(_cancellationToken))
            {
                // Only container services count, and only under the three exact names below.
                if (service.Type == EServiceProviderType.Container)
                {
                    switch (service.Name)
                    {
                        case "eldalin-storage":
                            storageService = true;
                            break;
                        case "eldalin-management":
                            managementService = true;
                            break;
                        case "eldalin-agent":
                            agentService = true;
                            break;
                    }
                }
            }

            // Once the storage service exists the node is at least ClusterConfigured, and ServicesInstalled only
            // when all three services exist.
            if (storageService)
            {
                // For example, storage and agent services without the management service still
                // give ClusterConfigured.
                if (managementService && agentService)
                    return ENodeConfigurationStatus.ServicesInstalled;
                return ENodeConfigurationStatus.ClusterConfigured;
            }
            // Without the storage service, a mounted volume means StorageConfigured. Without
            // either, a successful ping means NetworkConfigured, and otherwise the stage falls
            // through to Unknown.
            if (await evaluateStorageExistence()) return ENodeConfigurationStatus.StorageConfigured;

            using var ping = new Ping();
            if (await evaluateNetworkConnectivity(ping) == EClusterNodeStatus.Online) return ENodeConfigurationStatus.NetworkConfigured;
        }
        catch
        {
            // ignored
        }

        return ENodeConfigurationStatus.Unknown;
    }
}
