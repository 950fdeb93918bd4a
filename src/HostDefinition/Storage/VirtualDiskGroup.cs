/*
 * A named storage group holding its capacity, physical disks and virtual disks.
 */
namespace HostDefinition.Storage;

public class VirtualDiskGroup
{
    /// <summary>
    /// Virtual; the base type throws NotSupportedException, so creating a disk needs an overriding
    /// subclass.
    /// </summary>
    public virtual Task<VirtualDisk> CreateVirtualDiskAsync(string name, int allocation, VolumeOptions options)
    {
        throw new NotSupportedException();
    }

    public Guid Id { get; init; } = Guid.Empty;

    public string Name { get; set; } = string.Empty;

    public long Capacity { get; set; }

    public List<PhysicalDisk> PhysicalDisks { get; set; } = new();

    public List<VirtualDisk> VirtualDisks { get; set; } = new();
}
