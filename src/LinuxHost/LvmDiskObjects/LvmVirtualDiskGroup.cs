using HostDefinition.Storage;

namespace LinuxHost.LvmDiskObjects;

/// <summary>
/// An LVM volume group; its volumes are logical volumes created through the manager.
/// </summary>
public class LvmVirtualDiskGroup : VirtualDiskGroup
{
    private readonly LogicalVolumeManager _manager;

    public LvmVirtualDiskGroup(LogicalVolumeManager manager)
    {
        ArgumentNullException.ThrowIfNull(manager);
        _manager = manager;
    }

    /// <summary>
    /// Creates a logical volume taking <paramref name="allocation"/> percent of the group, with the options' RAID level.
    /// </summary>
    public override Task<VirtualDisk> CreateVirtualDiskAsync(string name, int allocation, VolumeOptions options)
    {
        return _manager.CreateVirtualDiskAsync(this, name, allocation, options);
    }
}
