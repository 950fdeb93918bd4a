/*
 * Implements IDiskManager on Linux. It runs lsblk, smartctl and the LVM report commands on the
 * node and parses their JSON, and it creates groups and volumes with pvcreate, vgcreate and
 * lvcreate. Groups are rebuilt from scratch on every query by joining the vgs, pvs and lvs reports
 * on group name, so findGroupAsync rescans everything; each creation is confirmed through it.
 * Groups are returned as LvmVirtualDiskGroup holding this manager, and CreateVirtualDiskAsync
 * takes such a group and formats each new volume as ext4.
 */
using System.Runtime.CompilerServices;
using HostDefinition;
using HostDefinition.Storage;
using LinuxHost.Extensions;
using LinuxHost.LvmDiskObjects;
using LinuxHost.Services;

namespace LinuxHost;

/// <summary>
/// Disks through lsblk and smartctl, groups and volumes through LVM, mount points as systemd mount units.
/// </summary>
public class LogicalVolumeManager : IDiskManager
{
    /// <summary>
    /// Asks for JSON with sizes in plain bytes and no unit suffix, so sizes parse as numbers.
    /// </summary>
    private const string ReportOptions = "--reportformat json --units b --nosuffix";
    private readonly LinuxNode _node;

    public LogicalVolumeManager(LinuxNode node)
    {
        _node = node;
    }

    /// <summary>
    /// A disk holding a file system, a partition or a mount counts as initialized.
    /// </summary>
    public async IAsyncEnumerable<PhysicalDisk> GetPhysicalDisksAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // -b gives sizes in bytes. MOUNTPOINTS lists every mount point, with null entries when
        // there is none.
        var devices = await _node.ExecuteAsync<BlockDeviceList>("lsblk",
            "-J -b -o PATH,TYPE,SIZE,VENDOR,MODEL,SERIAL,HOTPLUG,FSTYPE,MOUNTPOINTS", cancellationToken);

        foreach (var device in devices?.BlockDevices ?? [])
        {
            // Only top-level entries of type disk count; their children are not walked here.
            if (device.Type != "disk")
                continue;

            // One smartctl call per disk. Output without a status gives SmartOk false.
            var smart = await _node.ExecuteAsync<SmartctlOutput>("smartctl", $"-H -j {device.Path}", cancellationToken);

            yield return new PhysicalDisk
            {
                Path = device.Path,
                Capacity = device.Size,
                Vendor = device.Vendor?.Trim() ?? string.Empty,
                Model = device.Model?.Trim() ?? string.Empty,
                SerialNumber = device.Serial?.Trim() ?? string.Empty,
                IsHotRemovable = device.HotPlug,
                SmartOk = smart?.Status?.Passed ?? false,
                IsInitialized = device.FileSystemType is not null || device.Children is { Count: > 0 } ||
                                device.MountPoints?.Any(m => m is not null) == true
            };
        }
    }

    public async IAsyncEnumerable<VirtualDiskGroup> GetVirtualDiskGroupsAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The three reports are read once, up front, and joined in memory by group name.
        var groups = await _node.ExecuteAsync<LvmReport>("vgs",
            $"{ReportOptions} -o vg_name,vg_uuid,vg_size", cancellationToken);
        var physicalVolumes = await _node.ExecuteAsync<LvmReport>("pvs",
            $"{ReportOptions} -o pv_name,vg_name", cancellationToken);
        var logicalVolumes = await _node.ExecuteAsync<LvmReport>("lvs",
            $"{ReportOptions} -o lv_name,vg_name,lv_path,lv_size,segtype,stripes,data_stripes", cancellationToken);
        // The disk list is gathered once so each physical volume can be matched to full disk
        // details by path.
        var disks = await GetPhysicalDisksAsync(cancellationToken).ToListAsync(cancellationToken);

        foreach (var vg in groups?.Report.SelectMany(r => r.VolumeGroups ?? []) ?? [])
        {
            // A physical volume that is not among the disks, such as a partition like /dev/sdb1,
            // becomes a PhysicalDisk holding only its path.
            var group = new LvmVirtualDiskGroup(this)
            {
                Id = new Guid(vg.Uuid.ToByteArray()),
                Name = vg.Name,
                Capacity = vg.Size,
                PhysicalDisks = (physicalVolumes?.Report.SelectMany(r => r.PhysicalVolumes ?? []) ?? [])
                    .Where(pv => pv.GroupName == vg.Name)
                    .Select(pv => disks.FirstOrDefault(d => d.Path == pv.Name) ?? new PhysicalDisk { Path = pv.Name })
                    .ToList()
            };

            // The lvs report is rescanned for each group, and volumes of other groups are skipped
            // by name.
            foreach (var lv in logicalVolumes?.Report.SelectMany(r => r.LogicalVolumes ?? []) ?? [])
            {
                if (lv.GroupName != vg.Name)
                    continue;

                // One lsblk call per volume for used space and mount points. No device gives 0
                // used and no mounts.
                var device = (await _node.ExecuteAsync<BlockDeviceList>("lsblk",
                    $"-J -b -o PATH,FSUSED,MOUNTPOINTS {lv.Path}", cancellationToken))?.BlockDevices.FirstOrDefault();

                // A striped volume counts as Striping only with more than one stripe;
                // single-stripe and linear volumes map to Unknown. Mirrors is stripes /
                // data_stripes - 1: stripes 2 and data_stripes 1 give 1, and DataStripes 0 gives 0
                // instead of dividing by zero.
                group.VirtualDisks.Add(new VirtualDisk
                {
                    Group = group,
                    Name = lv.Name,
                    Path = lv.Path,
                    Capacity = lv.Size,
                    UsedSpace = device?.FileSystemUsed ?? 0,
                    MountPoints = device?.MountPoints?.OfType<string>().ToList() ?? [],
                    Options = new VolumeOptions
                    {
                        RaidLevel = lv.SegmentType switch
                        {
                            "striped" when lv.Stripes > 1 => ERaidLevel.Striping,
                            "raid1" => ERaidLevel.Mirroring,
                            "raid5" => ERaidLevel.StripedParity,
                            "raid6" => ERaidLevel.DualParity,
                            "raid10" => ERaidLevel.MirroredStriping,
                            _ => ERaidLevel.Unknown
                        },
                        Stripes = lv.DataStripes,
                        Mirrors = lv.DataStripes > 0 ? lv.Stripes / lv.DataStripes - 1 : 0
                    }
                });
            }

            // A group is yielded only after all its volumes have been added.
            yield return group;
        }
    }

    public async Task<VirtualDiskGroup> CreateVirtualDiskGroupAsync(string name, IEnumerable<PhysicalDisk> physicalDisks,
        CancellationToken cancellationToken = default)
    {
        // Each path is shell-escaped, and the joined list is used for both commands.
        var paths = string.Join(' ', physicalDisks.Select(d => LinuxNode.EscapeShellArgument(d.Path)));

        // -y answers yes to pvcreate's prompts; vgcreate then groups the same paths under the
        // escaped name.
        await _node.ExecuteAsync("pvcreate", $"-y {paths}", cancellationToken);
        await _node.ExecuteAsync("vgcreate", $"{LinuxNode.EscapeShellArgument(name)} {paths}", cancellationToken);

        // Success is judged by whether the group now appears in a fresh scan; if it does not,
        // HostException is thrown.
        return await findGroupAsync(name, cancellationToken)
               ?? throw new HostException($"Unable to create volume group {name}");
    }

    /// <summary>
    /// Mounts the volume now and at every boot through a systemd mount unit.
    /// </summary>
    public async Task AddMountPointAsync(VirtualDisk volume, string path)
    {
        // The mount directory must exist before the unit is started.
        Directory.CreateDirectory(path);
        // systemd requires a mount unit to be named after its escaped path, e.g. /mnt/data gives
        // mnt-data.mount.
        var unitName = (await _node.ExecuteAsync("systemd-escape", $"-p --suffix=mount {LinuxNode.EscapeShellArgument(path)}")).Trim();

        var unit = new SystemdUnitFile
        {
            Unit = new SystemdUnit { Description = $"{volume.Name} mounted at {path}" },
            Mount = new SystemdMount { What = volume.Path, Where = path, Type = "ext4", Options = "defaults" },
            Install = new SystemdInstall { WantedBy = ["multi-user.target"] }
        };

        // daemon-reload must come before enable, or systemd would not know the new unit file.
        await File.WriteAllTextAsync(Path.Combine(Constants.SystemdUnitDirectoryPath, unitName), unit.ToIni());
        await _node.ExecuteAsync("systemctl", "daemon-reload");
        await _node.ExecuteAsync("systemctl", $"enable --now {unitName}");

        // The caller's object is updated without duplicates, so it matches without a new query.
        if (!volume.MountPoints.Contains(path))
            volume.MountPoints.Add(path);
    }

    public async Task<IEnumerable<string>> GetAllBlockDevicesAsync(CancellationToken cancellationToken = default)
    {
        var devices = await _node.ExecuteAsync<BlockDeviceList>("lsblk", "-J -o PATH", cancellationToken);

        // flatten walks depth-first with each parent before its children, so partitions and LVM
        // volumes follow their disk.
        return flatten(devices?.BlockDevices ?? []).Select(d => d.Path).ToList();
    }

    public void Dispose()
    {
        // noop
    }

    /// <summary>
    /// Without explicit stripes the volume spreads over every disk of the group that its RAID level allows.
    /// </summary>
    internal async Task<VirtualDisk> CreateVirtualDiskAsync(LvmVirtualDiskGroup group, string name, int allocation,
        VolumeOptions options)
    {
        var disks = group.PhysicalDisks.Count;
        // Stripe counts follow from group size. With 4 disks: striped 4, raid5 3, raid6 2, raid10
        // 2. Linear and raid1 pass no -i, and a result of zero or less also omits -i.
        var (type, stripes) = options.RaidLevel switch
        {
            ERaidLevel.Unknown => ("linear", 0),
            ERaidLevel.Striping => ("striped", disks),
            ERaidLevel.Mirroring => ("raid1", 0),
            ERaidLevel.StripedParity => ("raid5", disks - 1),
            ERaidLevel.DualParity => ("raid6", disks - 2),
            ERaidLevel.MirroredStriping => ("raid10", disks / 2),
            _ => throw new ArgumentOutOfRangeException(nameof(options), options.RaidLevel, null)
        };

        // An explicit Stripes value overrides the computed count.
        if (options.Stripes > 0)
            stripes = options.Stripes;

        // lvcreate refuses a name the group already has, but its exit code is not seen: the old volume must not be formatted.
        if ((await findGroupAsync(group.Name, default))?.VirtualDisks.Any(v => v.Name == name) == true)
            throw new HostException($"Unable to create volume {name}");

        // -l allocation%VG takes that share of the group's total size, e.g. 50 gives half the
        // group.
        var arguments = $"-y --type {type} -l {allocation}%VG -n {LinuxNode.EscapeShellArgument(name)}";
        if (stripes > 0)
            arguments += $" -i {stripes}";
        // -m is added only when mirrors are requested; otherwise lvcreate's default mirror count
        // applies.
        if (options.Mirrors > 0)
            arguments += $" -m {options.Mirrors}";

        await _node.ExecuteAsync("lvcreate", $"{arguments} {LinuxNode.EscapeShellArgument(group.Name)}");

        // The new volume is looked up to get its path. Its absence means creation failed, and
        // HostException is thrown.
        var volume = (await findGroupAsync(group.Name, default))?.VirtualDisks.FirstOrDefault(v => v.Name == name)
                     ?? throw new HostException($"Unable to create volume {name}");

        // Formatted as ext4 to match the Type that AddMountPointAsync writes into mount units.
        await _node.ExecuteAsync("mkfs", $"-t ext4 {LinuxNode.EscapeShellArgument(volume.Path)}");

        return volume;
    }

    /// <summary>
    /// Scans every group and volume on each call and stops at the first name match.
    /// </summary>
    private async Task<VirtualDiskGroup?> findGroupAsync(string name, CancellationToken cancellationToken)
    {
        await foreach (var group in GetVirtualDiskGroupsAsync(cancellationToken))
        {
            if (group.Name == name)
                return group;
        }

        return null;
    }

    private static IEnumerable<BlockDevice> flatten(IEnumerable<BlockDevice> devices)
        => devices.SelectMany(d => flatten(d.Children ?? []).Prepend(d));
}
