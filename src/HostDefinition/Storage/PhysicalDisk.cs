namespace HostDefinition.Storage;

/// <summary>
/// Describes one physical drive; Capacity is its size in bytes.
/// </summary>
public class PhysicalDisk
{
    public long Capacity { get; set; }

    public bool IsInitialized { get; set; }

    public bool SmartOk { get; set; }

    public bool IsHotRemovable { get; set; }

    public string Vendor { get; set; } = string.Empty;

    public string Model { get; set; } = string.Empty;

    public string SerialNumber { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;
}
