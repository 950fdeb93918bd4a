namespace HostDefinition.Storage;

/// <summary>
/// A volume carved from a VirtualDiskGroup; Group is required, so every instance is created with
/// its owning group.
/// </summary>
public class VirtualDisk
{
    /// <summary>
    /// Gets or sets the used size from volume.
    /// </summary>
    public long UsedSpace { get; set; }

    public long Capacity { get; set; }

    /// <summary>
    /// Gets or sets the group that contains the volume.
    /// </summary>
    public required VirtualDiskGroup Group { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to new VolumeOptions, whose RaidLevel starts at enum value zero, Striping, not
    /// Unknown.
    /// </summary>
    public VolumeOptions Options { get; set; } = new();

    public string Path { get; set; } = string.Empty;

    public List<string> MountPoints { get; set; } = new();
}
