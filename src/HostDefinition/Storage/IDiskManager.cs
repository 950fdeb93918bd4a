namespace HostDefinition.Storage;

/// <summary>
/// Lists drives and volume groups, creates groups from chosen disks and adds mount points.
/// </summary>
public interface IDiskManager : IDisposable
{
    IAsyncEnumerable<PhysicalDisk> GetPhysicalDisksAsync(CancellationToken cancellationToken = default);

    IAsyncEnumerable<VirtualDiskGroup> GetVirtualDiskGroupsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Method to create virtual disk group.
    /// </summary>
    /// <param name="physicalDisks">Physical disk which volume will be created.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task representing created virtual disk group.</returns>
    Task<VirtualDiskGroup> CreateVirtualDiskGroupAsync(string name,
        IEnumerable<PhysicalDisk> physicalDisks,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no cancellation token, unlike the other members.
    /// </summary>
    Task AddMountPointAsync(VirtualDisk volume, string path);

    Task<IEnumerable<string>> GetAllBlockDevicesAsync(CancellationToken cancellationToken = default);
}
