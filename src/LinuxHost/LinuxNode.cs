/*
 * Runs a Linux host as a cluster node by reading its identity from system files, keeping settings
 * in a SQLite database and running shell commands through bash. The constructor creates the data
 * directory and certificate files, builds the database options and the disk, network, service,
 * user and update managers, then starts a background monitor. The monitor first works out the
 * node's setup stage and then pings a test address about once a minute to set Status. The managers
 * receive this node and call back into ExecuteAsync, GetBinaryPathAsync and DbContextOptions, so
 * the node's fields must be set before they are used.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using HostDefinition;
using HostDefinition.Cluster;
using HostDefinition.Networking;
using HostDefinition.Services;
using HostDefinition.Storage;
using HostDefinition.UserManagement;
using LinuxHost.Entities;
using LinuxHost.Helpers;
using Microsoft.EntityFrameworkCore;
using NLog;
using UpdateLibrary;
using Process = System.Diagnostics.Process;

namespace LinuxHost;

public static class Constants
{
    /// <summary>
    /// Each path can be overridden by an environment variable, which is read once when the class is
    /// first used; an unset variable falls back to the sysfs file.
    /// </summary>
    public static readonly string HostDeviceIdPath =
        Environment.GetEnvironmentVariable("ELDALIN_HOST_DEVICE_ID_PATH") ?? "/sys/class/dmi/id/product_uuid";
    public const string HostNamePath = "/etc/hostname";
    public static readonly string SerialNumberPath =
        Environment.GetEnvironmentVariable("ELDALIN_SERIAL_NUMBER_PATH") ?? "/sys/class/dmi/id/product_serial";
    public const string NetplanConfigurationDirectoryPath = "/etc/netplan";
    public const string NetplanTemporaryConfigurationDirectoryPath = "/run/netplan";
    public const string SystemdUnitDirectoryPath = "/etc/systemd/system";

    /// <summary>
    /// Name prefixes that mark network devices as forbidden.
    /// </summary>
    public static readonly string[] ForbiddenNetworkDeviceNamePrefixes = ["docker", "veth", "br-"];
}

public class LinuxNode : IClusterNode
{
    internal const string DatabasePath = "/srv/eldalin/system.db";
    /// <summary>
    /// Read once per process; when the variable is unset, the literal address is used whenever the
    /// stored ping setting is blank.
    /// </summary>
    private static readonly string DefaultTestAddress =
        Environment.GetEnvironmentVariable("ELDALIN_DEFAULT_TEST_ADDRESS") ?? "1.1.1.1";

    private readonly CancellationToken _cancellationToken;
    /// <summary>
    /// Cache filled by GetBinaryPathAsync so `which` runs at most once per name while the cached
    /// path is kept.
    /// </summary>
    private readonly Dictionary<string, string> _binariesPaths = new();
    private readonly DbContextOptions<SystemDbContext> _dbContextOptions;
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private Guid _id = Guid.Empty;
    private string _name = string.Empty;
    private readonly Task _monitor;
    /// <summary>
    /// Stays null until the first evaluation finishes, and ConfigurationStatus reports the enum
    /// default until then.
    /// </summary>
    private ENodeConfigurationStatus? _configurationStatus;
    private string _serialNumber = string.Empty;

    public LinuxNode(CancellationToken cancellationToken = default)
    {
        _cancellationToken = cancellationToken;

        if (!Directory.Exists("/srv/eldalin"))
            Directory.CreateDirectory("/srv/eldalin");
            
        // Blocks the constructor until the CA and server certificate files exist, so they are on
        // disk before any manager or the monitor starts.
        doCertificateAuthoritySetupAsync().GetAwaiter().GetResult();

        _dbContextOptions = new DbContextOptionsBuilder<SystemDbContext>()
            .UseSqlite($"Data Source={DatabasePath}")
            .Options;

        DiskManager = new LogicalVolumeManager(this);
        NetworkManager = new NetplanManager(this);
        ServiceManager = new ServiceManager(this);
        UserManager = new NameServiceSwitchManager(this);
        UpdateLoader = new UpdateLoader(this);
        
        // Started last because the monitor's first evaluation reads ServiceManager and
        // DiskManager; starting it earlier could run against managers that are still null.
        _monitor = Task.Run(monitor, cancellationToken);
    }

    public Guid Id
    {
        get
        {
            // Cached after the first good read; a failed TryParse leaves _id as Guid.Empty, so the
            // next call reads the file again.
            if (!_id.Equals(Guid.Empty))
                return _id;

            if (!File.Exists(Constants.HostDeviceIdPath))
                throw new HostException("Host device id file not found");

            try
            {
                if (!Guid.TryParse(File.ReadAllText(Constants.HostDeviceIdPath), out _id))
                    throw new HostException("Unable to parse host device id");
            }
            catch (UnauthorizedAccessException)
            {
                throw new HostException("Access denied to host device id file");
            }
            
            return _id;
        }
    }

    public string Name
    {
        get
        {
            // An empty hostname file leaves _name empty, so every later call reads the file again.
            if (!string.IsNullOrEmpty(_name))
                return _name;

            if (!File.Exists(Constants.HostNamePath))
                throw new HostException("Host name file not found");
            
            try
            {
                _name = File.ReadAllText(Constants.HostNamePath).Trim();
            }
            catch (UnauthorizedAccessException)
            {
                throw new HostException("Access denied to host name file");
            }
            
            return _name;
        }
        set
        {
            try
            {
                // Writes the value exactly as given, with no newline added, while the getter trims
                // what it reads; any failure is rethrown as HostException.
                File.WriteAllText(Constants.HostNamePath, value);
                _name = value;
            }
            catch
            {
                throw new HostException("Unable to set host name");
            }
        }
    }

    public string SerialNumber
    {
        get
        {
            if (!string.IsNullOrEmpty(_serialNumber))
                return _serialNumber;

            if (!File.Exists(Constants.SerialNumberPath))
                throw new HostException("Host serial number file not found");
            
            try
            {
                // Only a non-empty trimmed value is cached; any read error becomes HostException.
                _serialNumber = File.ReadAllText(Constants.SerialNumberPath).Trim();
                return _serialNumber;
            }
            catch
            {
                throw new HostException("Unable to get host serial number");
            }
        }
    }

    public Cluster Cluster { get; }

    public EClusterNodeStatus Status { get; private set; }

    public ENodeConfigurationStatus ConfigurationStatus => _configurationStatus ?? default;
    public EClusterRole Role { get; set; }
    public INetworkManager NetworkManager { get; }
    public IDiskManager DiskManager { get; }
    public IServiceManager ServiceManager { get; }
    public IUserManager UserManager { get; }
    public UpdateLoader UpdateLoader { get; }
    internal DbContextOptions<SystemDbContext> DbContextOptions => _dbContextOptions;

    public CancellationToken CancellationToken => _cancellationToken;

    public async Task RefreshNodeStatusAsync()
    {
        // Overwrites whatever the monitor has stored, and the monitor's first evaluation keeps
        // this value if it finishes first.
        _configurationStatus = await evaluateNodeConfigurationStatus();
    }

    public Task RebootAsync()
    {
        return ExecuteAsync("systemctl reboot", null, _cancellationToken);
    }

    public Task PowerOffAsync()
    {
        return ExecuteAsync("systemctl poweroff", null, _cancellationToken);
    }

    public async Task<FileStream> GetFileAsync(string fileName)
    {
        if (!File.Exists(fileName))
            throw new FileNotFoundException("File not found", fileName);

        // Wraps the name in single quotes by turning each ' into '\'' and then doubles any
        // backslashes before a double quote and escapes that quote, so the name survives the outer
        // double quotes ExecuteAsync puts around the command. For example, a"b becomes a\"b.
        var quotedFileName = Regex.Replace(
            fileName.Replace("'", "'\\''"),
            "(\\\\*)\"",
            match => match.Groups[1].Value + match.Groups[1].Value + "\\\""
        );

        // gzip and single-line base64 turn the file into text that fits through the captured
        // stdout, and the text is decoded back to bytes here.
        var compressedBytes = Convert.FromBase64String(
            await ExecuteAsync($"cat '{quotedFileName}' | gzip | base64 -w 0", null, _cancellationToken)
        );

        var compressedStream = new MemoryStream(compressedBytes);
        var decompressedStreamPath = Path.GetTempFileName();
        // DeleteOnClose removes the temporary file when the caller disposes the returned stream,
        // so the caller owns the stream and its cleanup.
        var decompressedStream = new FileStream(decompressedStreamPath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose);
        var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress);
        
        try
        {
            await zipStream.CopyToAsync(decompressedStream, _cancellationToken);
            decompressedStream.Position = 0;
            
            return decompressedStream;
        }
        catch
        {
            // On failure the partial stream is disposed, which also deletes its temporary file,
            // before the error is passed on.
            await decompressedStream.DisposeAsync();
            throw;
        }
        finally
        {
            // Disposing the GZipStream also releases the MemoryStream under it.
            await zipStream.DisposeAsync();
        }
    }

    public async Task<string> GetConfigurationAsync(string key)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        await using var db = new SystemDbContext(_dbContextOptions);

        // Migrating on every call makes sure the schema exists before the first query, even on a
        // new database file.
        await db.Database.MigrateAsync(_cancellationToken);

        var configuration = await db.Configurations
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Name == key, _cancellationToken);

        // A missing key and a stored null both come back as an empty string, so callers cannot
        // tell them apart.
        return configuration?.Value ?? string.Empty;
    }

    public async Task SetConfigurationAsync(string key, string value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        await using var db = new SystemDbContext(_dbContextOptions);

        await db.Database.MigrateAsync(_cancellationToken);

        // Updates the row if one exists and inserts it if not, so each key keeps a single row
        // while callers go through this method.
        var configuration = await db.Configurations.FirstOrDefaultAsync(c => c.Name == key, _cancellationToken);
        if (configuration == null)
        {
            await db.Configurations.AddAsync(new ConfigurationEntity
            {
                Name = key,
                Value = value
            }, _cancellationToken);
        }
        else
        {
            configuration.Value = value;
        }

        await db.SaveChangesAsync(_cancellationToken);
    }

    /// <summary>
    /// Quotes a value as one shell word for the command lines ExecuteAsync runs.
    /// </summary>
    internal static string EscapeShellArgument(string value) => "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";

    internal async Task<string> ExecuteAsync(string command, string? parameters = null, CancellationToken cancellationToken = default)
    {
        // The command and parameters are joined with a space and passed to bash -c inside double
        // quotes; parameters are not quoted, so callers quote single words with
        // EscapeShellArgument.
        var commandLine = $"-c \"{command} {parameters}\"";
        
        using var process = new Process
        {
            StartInfo = new ProcessStartInfo
            {
                Arguments = commandLine,
                FileName = "/bin/bash",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                Environment = { { "LVM_SUPPRESS_FD_WARNINGS", "1" } }
            }
        };

        process.Start();

        // Only stdout is captured and returned; stderr is not redirected and the exit code is
        // never checked, so a failed command shows up only as empty or partial output.
        var output = await process.StandardOutput.ReadToEndAsync(cancellationToken);

        await process.WaitForExitAsync(cancellationToken);
        process.Close();

        return output;
    }

    internal async Task<T?> ExecuteAsync<T>(string command, string? parameters = null, CancellationToken cancellationToken = default)
    {
        var result = await ExecuteAsync(command, parameters, cancellationToken);

        try
        {
            // Blank output is turned into the JSON literal null, so a command that prints nothing
            // gives default(T) instead of a parse error; for example, empty output as a List gives
            // null.
            return JsonSerializer.Deserialize<T>(
                string.IsNullOrWhiteSpace(result) ? "null" : result
            );
        }
        catch
        {
            // Logs the command and its raw output before rethrowing, so the failing text can be
            // seen.
            _logger.Error("Unable to deserialize result of command " + command + " " + parameters);
            _logger.Error(result);
            throw;
        }
    }

    internal async Task<string> GetBinaryPathAsync(string name)
    {
        var foundPath = _binariesPaths.GetValueOrDefault(name);
        if (foundPath is not null)
            return foundPath;

        // Runs `which <name>`; an empty trimmed result means the binary was not found on PATH and
        // throws HostException.
        var path = (await ExecuteAsync("which", name)).Trim();

        if (string.IsNullOrEmpty(path))
            throw new HostException("Unable to find binary " + name);

        // TryAdd keeps the first path stored if two calls resolve the same name at once.
        _binariesPaths.TryAdd(name, path);
        
        return path;
    }

    private async Task monitor()
    {
        var status = await evaluateNodeConfigurationStatus();

        // A refresh that ended during this first evaluation read newer settings; it stays.
        _configurationStatus ??= status;

        using var ping = new Ping();

        // Each pass catches and logs its own errors, so one failed pass never ends the loop.
        while (!_cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Runs on every pass, so certificate files deleted while the service runs are
                // created again within about a minute.
                await doCertificateAuthoritySetupAsync();
                
                // Read again each pass, so a changed ping address takes effect on the next cycle
                // without a restart.
                var address = await GetConfigurationAsync(ConfigurationKey.PingTestAddress);
                if (string.IsNullOrWhiteSpace(address))
                    address = DefaultTestAddress;

                Status = await evaluateNetworkConnectivity(ping, address);
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Unable to perform ping");
            }

            // Returns early when the token is cancelled, so shutdown does not wait out the full 60
            // seconds.
            _cancellationToken.WaitHandle.WaitOne(60_000);
        }
    }

    private async Task doCertificateAuthoritySetupAsync()
    {
        var directory = Directory.CreateDirectory(Path.Combine("/srv/eldalin/", ".certificates"));
        
        var caCertificatePath = Path.Combine(directory.FullName, "ca.crt");
        var caKeyPath = Path.Combine(directory.FullName, "ca.key");
        var pfxCertificatePath = Path.Combine(directory.FullName, "licensing-service.pfx");
        
        CertificateManager.CACertificateResult? certificateAuthority = null;
            
        // If either the CA certificate or its key is missing, both are created again.
        if (!File.Exists(caCertificatePath) || !File.Exists(caKeyPath))
        {
            _logger.Info("Generating CA certificate and key");
            certificateAuthority = CertificateManager.GenerateCACertificate(
                "Eldalin Unified Protection Internal CA", 4096, 10
            );

            await File.WriteAllTextAsync(caCertificatePath, certificateAuthority.CertificatePem, _cancellationToken);
            // The key file is created empty and limited to owner read and write before the private
            // key is written into it, so the key is never stored under wider default permissions.
            File.Create(caKeyPath).Dispose();
            File.SetUnixFileMode(caKeyPath, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            await File.WriteAllTextAsync(caKeyPath, certificateAuthority.PrivateKeyPem, _cancellationToken);
        }

        if (!File.Exists(pfxCertificatePath))
        {
            // Reuses a CA created just above, or loads the existing one from its PEM files.
            certificateAuthority ??= CertificateManager.LoadCAFromPemFiles(caCertificatePath, caKeyPath);
            var pfxCertificate = CertificateManager.GenerateServerCertificate(
                "localhost", "panel.xcm.eldalin.com",
                certificateAuthority, 2048, 1
            );
        
            var pfxBytes = CertificateManager.ExportToPfxWithChain(pfxCertificate, certificateAuthority, "");

            CertificateManager.SavePfxToFile(pfxBytes, pfxCertificatePath);
        }
    }

    private static async Task<EClusterNodeStatus> evaluateNetworkConnectivity(
        Ping ping, string address)
    {
        try
        {
            // Any reply status other than Success counts as offline, and PingException also maps
            // to Offline; other exceptions reach the caller.
            var reply = await ping.SendPingAsync(address);
            
            return reply.Status.Equals(IPStatus.Success) 
                ? EClusterNodeStatus.Online 
                : EClusterNodeStatus.Offline;
        }
        catch (PingException)
        {
            return EClusterNodeStatus.Offline;
        }
    }

    private async Task<bool> evaluateStorageExistence()
    {
        await foreach (var group in DiskManager.GetVirtualDiskGroupsAsync(_cancellationToken))
        {
            // Only the group and volume with these exact names count, and the volume must be
            // mounted at /mnt/storage.
            if (group.Name != "eldalin-vg")
                continue;

            var volume = group.VirtualDisks.FirstOrDefault(volume => volume.Name == "eldalin-lv");
            // Returns false at once when the named group lacks the volume, but if the volume
            // exists and is not mounted there the search goes on with the remaining groups.
            if (volume is null)
                return false;
            
            if (volume.MountPoints.Contains("/mnt/storage"))
                return true;
        }
        
        return false;
    }

    private async Task<ENodeConfigurationStatus> evaluateNodeConfigurationStatus()
    {
        try
        {
            // prevent from startup scripts if already executed
            if (File.Exists("/srv/eldalin/.initialized"))
                return ENodeConfigurationStatus.Finished;

            var dmzSetting = await GetConfigurationAsync(ConfigurationKey.DemilitarizedZoneEnabled);
            var storageService = false;
            var managementService = false;
            var agentService = false;
            // The licensing container counts as present unless the working-mode setting parses as
            // true; for example, "True" makes it required, while an empty or unparseable value
            // counts it as satisfied.
            var licensingService = !(bool.TryParse(dmzSetting, out var dmzSettingValue) && dmzSettingValue);
            var areImagesAvailable = true;

            await foreach (var service in ServiceManager.GetServicesAsync(_cancellationToken))
            {
                // Only container services whose configuration is a DockerContainer are counted,
                // and every such service, not just the four named ones, goes through the image
                // check.
                if (service.Type is not EServiceProviderType.Container)
                    continue;

                if (service.Configuration is not DockerContainer dockerContainer)
                    continue;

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
                    case "eldalin-licensing":
                        licensingService = true;
                        break;
                }

                // After the first missing image, later images are not checked.
                if (areImagesAvailable)
                {
                    areImagesAvailable = await ServiceManager.IsImageAvailableAsync(
                        dockerContainer.Image, _cancellationToken
                    );
                }
            }

            // Checks run from the latest stage to the earliest: with the storage container
            // present, all four containers with every image available give ServicesInstalled,
            // missing images give ServicesConfigured, and a missing container gives
            // ClusterConfigured.
            if (storageService)
            {
                if (managementService && agentService && licensingService)
                {
                    return areImagesAvailable
                        ? ENodeConfigurationStatus.ServicesInstalled
                        : ENodeConfigurationStatus.ServicesConfigured;
                }
                
                return ENodeConfigurationStatus.ClusterConfigured;
            }

            // Without the storage container, a mounted storage volume gives StorageConfigured.
            if (await evaluateStorageExistence())
                return ENodeConfigurationStatus.StorageConfigured;
            
            // An empty working-mode setting means no mode has been chosen, so the stage is
            // Unknown.
            if (string.IsNullOrEmpty(dmzSetting))
                return ENodeConfigurationStatus.Unknown;

            var address = await GetConfigurationAsync(ConfigurationKey.PingTestAddress);
            if (string.IsNullOrWhiteSpace(address))
                address = DefaultTestAddress;

            using var ping = new Ping();

            // With a mode chosen, a successful ping gives NetworkConfigured and a failed one gives
            // WorkingModeSelected.
            return await evaluateNetworkConnectivity(ping, address) == EClusterNodeStatus.Online
                ? ENodeConfigurationStatus.NetworkConfigured
                : ENodeConfigurationStatus.WorkingModeSelected;
        }
        catch (Exception exception)
        {
            // Any failure while evaluating is logged and reported as Unknown instead of being
            // thrown.
            _logger.Error(exception, "Unable to evaluate node configuration status");
            return ENodeConfigurationStatus.Unknown;
        }
    }
}
