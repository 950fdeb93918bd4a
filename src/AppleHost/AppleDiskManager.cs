/*
 * Manages storage on a macOS node by running diskutil commands through that node and deserializing
 * their output into object types. Physical disks come from a whole-disk listing followed by one
 * info query per disk. Virtual disk groups are APFS containers, tied back to those physical disks
 * by device identifier. The create methods run diskutil and then enumerate again to find what they
 * made. Mount points are written to /etc/fstab by volume UUID and then mounted with mount -a.
 */
using System.Buffers;
using System.Text.Json;
using AppleHost.ApfsDiskObjects;
using AppleHost.Extensions;
using HostDefinition.Storage;
using NLog;

namespace AppleHost;

/// <summary>
/// Provides services to manage storage drives on macOS hosts using diskutil/APFS.
/// </summary>
public class AppleDiskManager : IDiskManager, IDisposable
{
    /// <summary>
    /// Every shell command in this class runs through this node's ExecuteAsync.
    /// </summary>
    private readonly AppleNode _node;

    /// <summary>
    /// Initializes a new instance of the <see cref="AppleDiskManager"/> class
    /// that handles the specified <paramref name="node"/>.
    /// </summary>
    /// <param name="node">The <see cref="AppleNode"/> object to connect to.</param>
    public AppleDiskManager(AppleNode node)
    {
        ArgumentNullException.ThrowIfNull(node, nameof(node));
        _node = node;
    }

    /// <summary>
    /// plutil converts the plist that diskutil writes into JSON on stdout, reading from stdin, so
    /// System.Text.Json can parse it.
    /// </summary>
    private const string CommandListWholeDisks =
        "diskutil list -plist | plutil -convert json -o - -";

    /// <summary>
    /// The {0} placeholder receives a disk name already passed through ShellQuote.
    /// </summary>
    private const string CommandDiskInfo =
        "diskutil info -plist {0} | plutil -convert json -o - -";

    private const string CommandListApfsContainers =
        "diskutil apfs list -plist | plutil -convert json -o - -";

    private const string CommandCreateApfsContainer =
        "diskutil apfs createContainer {0}";

    private const string CommandAddApfsVolume =
        "diskutil apfs addVolume {0} APFS {1}";

    private const string CommandMountAll =
        "diskutil mountDisk all";

    /// <summary>
    /// Asynchronously retrieves an enumerable collection of physical disk objects.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// An <see cref="IAsyncEnumerable{PhysicalDisk}"/> representing the collection of physical disks.
    /// </returns>
    public async IAsyncEnumerable<PhysicalDisk> GetPhysicalDisksAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // A failure in this listing or its parsing is not caught and reaches the caller; a null
        // result or a missing WholeDisks list yields no disks.
        var listJson = await _node.ExecuteAsync(CommandListWholeDisks);
        var listOutput = JsonSerializer.Deserialize<DiskUtilListOutput>(listJson);
        if (listOutput?.WholeDisks is null)
            yield break;

        foreach (var diskName in listOutput.WholeDisks)
        {
            DiskInfoObject? info = null;
            // A disk whose info cannot be read or parsed is logged and skipped, so one bad disk
            // does not end the enumeration.
            try
            {
                var infoJson = await _node.ExecuteAsync(
                    string.Format(CommandDiskInfo, ShellQuote(diskName)));
                info = JsonSerializer.Deserialize<DiskInfoObject>(infoJson);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"Could not read disk info for {diskName}");
            }

            if (info is null)
                continue;

            // Path falls back to /dev/<name> when DeviceNode is empty. Model prefers ModelInfo,
            // then MediaName. SmartOk is true only for "Verified", ignoring case. Hot-removable
            // needs both removable and ejectable media. SerialNumber and IsInitialized are fixed
            // values.
            yield return new PhysicalDisk
            {
                Path = info.DeviceNode.Length > 0 ? info.DeviceNode : $"/dev/{diskName}",
                Vendor = info.VendorInfo?.Trim() ?? string.Empty,
                Model = info.ModelInfo?.Trim() ?? info.MediaName?.Trim() ?? string.Empty,
                Capacity = info.DiskSize,
                SerialNumber = string.Empty,
                IsInitialized = false,
                IsHotRemovable = info.RemovableMedia && info.Ejectable,
                SmartOk = string.Equals(info.SmartStatus, "Verified", StringComparison.OrdinalIgnoreCase)
            };
        }
    }

    /// <summary>
    /// Asynchronously retrieves an enumerable collection of virtual disk group.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns>
    /// An <see cref="IAsyncEnumerable{VirtualDiskGroup}"/> representing the collection of virtual disk groups.
    /// </returns>
    public async IAsyncEnumerable<VirtualDiskGroup> GetVirtualDiskGroupsAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Every physical disk is loaded first because each container is matched against the whole
        // list; this runs one diskutil info call per disk.
        List<PhysicalDisk>? physicalDisks = await GetPhysicalDisksAsync(cancellationToken).ToListAsync(cancellationToken);

        var listJson = await _node.ExecuteAsync(CommandListApfsContainers);

        List<ApfsContainerObject>? containers = null;
        // Unlike the physical listing, a parse failure here is logged and produces no groups
        // rather than an exception.
        try
        {
            var parsed = JsonSerializer.Deserialize<ApfsContainerListOutput>(listJson);
            containers = parsed?.Containers;
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "Could not parse APFS container list");
        }

        if (containers is null)
            yield break;

        // Mounted-drive data is read once and reused for every volume's used-space figure.
        var drives = DriveInfo.GetDrives();

        foreach (var container in containers)
        {
            // The Id is the container UUID when it parses, otherwise a new random Guid that
            // differs on each call. Disk match example: path "/dev/disk2" and store "disk2s2" fail
            // EndsWith but pass StartsWith("disk2s"). The trailing "s" keeps "disk1" from matching
            // "disk10s1".
            var virtualDiskGroup = new AppleVirtualDiskGroup(this)
            {
                Id = Guid.TryParse(container.Uuid, out var parsedId) ? parsedId : Guid.NewGuid(),
                Name = container.ContainerReference,
                Capacity = container.CapacityCeiling,
                PhysicalDisks = physicalDisks
                    .Where(p => container.PhysicalStores.Any(
                        s => p.Path.EndsWith(s.DeviceIdentifier, StringComparison.OrdinalIgnoreCase) ||
                             s.DeviceIdentifier.StartsWith(Path.GetFileName(p.Path) + "s", StringComparison.OrdinalIgnoreCase)))
                    .ToList()
            };

            // Each volume gets at most one mount point, taken from its MountPoint when it is
            // non-empty.
            foreach (var volume in container.Volumes)
            {
                var mountPoints = new List<string>();
                if (!string.IsNullOrEmpty(volume.MountPoint))
                    mountPoints.Add(volume.MountPoint);

                // Drive names are compared both with and without a trailing slash, so
                // "/Volumes/X/" still matches "/Volumes/X".
                var driveInfo = drives.FirstOrDefault(d =>
                    mountPoints.Contains(d.Name.TrimEnd('/')) ||
                    mountPoints.Contains(d.Name));

                // Each volume reports the container's capacity ceiling, not a size of its own.
                // Used space comes from the mounted drive when one is found (500 GB total minus
                // 200 GB free gives 300 GB), otherwise from APFS's CapacityInUse.
                var virtualDisk = new VirtualDisk
                {
                    Group = virtualDiskGroup,
                    Name = volume.Name,
                    Path = $"/dev/{volume.DeviceIdentifier}",
                    MountPoints = mountPoints,
                    Capacity = container.CapacityCeiling,
                    UsedSpace = driveInfo is not null
                        ? driveInfo.TotalSize - driveInfo.AvailableFreeSpace
                        : volume.CapacityInUse,
                    Options = new VolumeOptions { RaidLevel = ERaidLevel.Unknown }
                };

                virtualDiskGroup.VirtualDisks.Add(virtualDisk);
            }

            // A group is yielded only after all of its volumes have been added.
            yield return virtualDiskGroup;
        }
    }

    /// <summary>
    /// Creates a new virtual disk group by grouping physical drives.
    /// </summary>
    /// <param name="name">The name of the new virtual disk group.</param>
    /// <param name="physicalDisks">One or more physical disks used to create the APFS container.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A Task object with result of <see cref="VirtualDiskGroup"/>.</returns>
    public async Task<VirtualDiskGroup> CreateVirtualDiskGroupAsync(
        string name,
        IEnumerable<PhysicalDisk> physicalDisks,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(name, nameof(name));
        ArgumentNullException.ThrowIfNull(physicalDisks, nameof(physicalDisks));

        var disks = physicalDisks.ToList();
        // An empty disk list throws ArgumentOutOfRangeException before the multi-disk check.
        ArgumentOutOfRangeException.ThrowIfZero(disks.Count, nameof(physicalDisks));

        // diskutil apfs createContainer supports a single physical store per invocation.
        if (disks.Count > 1)
            throw new NotSupportedException(
                "APFS containers created via diskutil support only one physical store. " +
                "Use Disk Utility for Fusion/multi-disk containers.");

        var disk = disks[0];
        _logger.Info($"Creating APFS container on {disk.Path}");

        // The command output is only logged; success is judged by finding the new container
        // afterwards.
        var json = await _node.ExecuteAsync(
            string.Format(CommandCreateApfsContainer, ShellQuote(disk.Path)));
        _logger.Info(json);

        // The match is an exact, case-sensitive comparison of paths, so the caller's disk Path
        // must be in the same form that GetPhysicalDisksAsync produces, or this throws below.
        await foreach (var group in GetVirtualDiskGroupsAsync(cancellationToken))
        {
            if (group.PhysicalDisks.Any(p => p.Path == disk.Path))
                return group;
        }

        throw new Exception("Unable to locate newly created APFS container");
    }

    /// <summary>
    /// Adds a volume to the named container, then enumerates every group again. It returns null
    /// when no group has that name or the volume is not found in it.
    /// </summary>
    internal async Task<VirtualDisk?> CreateVirtualDiskAsync(
        string containerReference,
        string name,
        int allocation,
        VolumeOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(name, nameof(name));
        _logger.Info($"Adding APFS volume '{name}' to container '{containerReference}'");

        var json = await _node.ExecuteAsync(
            string.Format(CommandAddApfsVolume, ShellQuote(containerReference), ShellQuote(name)));
        _logger.Info(json);

        // Group Name holds the container reference, so the first group with that exact reference
        // is searched for the first volume with that exact name.
        await foreach (var group in GetVirtualDiskGroupsAsync(cancellationToken))
        {
            if (group.Name == containerReference)
                return group.VirtualDisks.FirstOrDefault(v => v.Name == name);
        }

        return null;
    }

    /// <inheritdoc />
    public async Task AddMountPointAsync(VirtualDisk volume, string path)
    {
        // Ensure mount point directory exists before writing to fstab
        Directory.CreateDirectory(path);

        // awk prints the third field of the "Volume UUID" line; the doubled braces are literal
        // braces in the interpolated string.
        var uuid = (await _node.ExecuteAsync(
            $"diskutil info {ShellQuote(volume.Path)} | awk '/Volume UUID/{{print $3}}'")).Trim();

        if (string.IsNullOrEmpty(uuid))
            throw new Exception($"Unable to read UUID for volume {volume.Path}");

        // /etc/fstab line: UUID=<uuid> <mountpoint> apfs rw,auto,nobrowse 0 0
        var fstabLine = $"UUID={uuid} {path} apfs rw,auto,nobrowse 0 0";
        // This fstab path is read and written directly by this process, while the UUID and the
        // mount run through _node.
        const string fstabPath = "/etc/fstab";

        // The substring check stops a repeated call from appending the same line twice. The
        // leading newline keeps the entry on its own line when the file lacks a trailing newline.
        if (!(await File.ReadAllTextAsync(fstabPath)).Contains(fstabLine))
            await File.AppendAllTextAsync(fstabPath, $"{Environment.NewLine}{fstabLine}{Environment.NewLine}");

        // mount -a mounts every fstab entry, including the one just added.
        await _node.ExecuteAsync("mount -a");
    }

    /// <inheritdoc />
    public async Task<IEnumerable<string>> GetAllBlockDevicesAsync(CancellationToken cancellationToken = default)
    {
        // This uses the same whole-disk listing as GetPhysicalDisksAsync but skips the per-disk
        // info calls. It returns an empty sequence when the output parses to null.
        var listJson = await _node.ExecuteAsync(CommandListWholeDisks);
        var result = JsonSerializer.Deserialize<DiskUtilListOutput>(listJson);
        return result?.WholeDisks?.Select(d => $"/dev/{d}") ?? Enumerable.Empty<string>();
    }

    /// <summary>Releases resources used by this instance.</summary>
    public void Dispose()
    {
    }

    /// <summary>
    /// The value is wrapped in single quotes, and each inner quote becomes '"'"' (close,
    /// double-quoted quote, reopen). For example, a'b becomes 'a'"'"'b', and null becomes ''.
    /// </summary>
    private static string ShellQuote(string? value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "'\"'\"'") + "'";
    }

    /// <summary>
    /// A single static logger is shared by all instances and named after this class.
    /// </summary>
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
}
