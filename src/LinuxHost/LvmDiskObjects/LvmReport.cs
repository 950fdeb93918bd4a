/*
 * Maps the JSON that the LVM report commands, lsblk and smartctl print onto plain classes for
 * System.Text.Json. Properties are bound by their JSON key names. Numbers that arrive as strings
 * (sizes, stripe counts, used bytes) are parsed from strings into integers. Lists that a given
 * output may leave out are nullable, so readers must check them before use.
 */
using System.Text.Json.Serialization;

namespace LinuxHost.LvmDiskObjects;

/// <summary>
/// JSON report of pvs, vgs and lvs (--reportformat json --units b --nosuffix): sizes come as strings.
/// </summary>
public class LvmReport
{
    /// <summary>
    /// Starts empty, so a report without a "report" key still gives an empty list rather than null.
    /// </summary>
    [JsonPropertyName("report")] public List<LvmReportSection> Report { get; set; } = new();
}

public class LvmReportSection
{
    /// <summary>
    /// Each section is filled only from the keys it carries, so in any section two of these three
    /// lists may be null.
    /// </summary>
    [JsonPropertyName("pv")] public List<LvmPhysicalVolume>? PhysicalVolumes { get; set; }

    [JsonPropertyName("vg")] public List<LvmVolumeGroup>? VolumeGroups { get; set; }

    [JsonPropertyName("lv")] public List<LvmLogicalVolume>? LogicalVolumes { get; set; }
}

public class LvmPhysicalVolume
{
    [JsonPropertyName("pv_name")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("vg_name")] public string GroupName { get; set; } = string.Empty;
}

public class LvmVolumeGroup
{
    [JsonPropertyName("vg_name")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("vg_uuid")] public string Uuid { get; set; } = string.Empty;

    /// <summary>
    /// AllowReadingFromString turns a value such as "1073741824" into the number 1073741824. A
    /// string that is not a number fails the whole deserialization.
    /// </summary>
    [JsonPropertyName("vg_size"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long Size { get; set; }
}

public class LvmLogicalVolume
{
    [JsonPropertyName("lv_name")] public string Name { get; set; } = string.Empty;

    [JsonPropertyName("vg_name")] public string GroupName { get; set; } = string.Empty;

    [JsonPropertyName("lv_path")] public string Path { get; set; } = string.Empty;

    [JsonPropertyName("lv_size"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long Size { get; set; }

    [JsonPropertyName("segtype")] public string SegmentType { get; set; } = string.Empty;

    /// <summary>
    /// Read from a string like the sizes; stays 0 when the key is absent.
    /// </summary>
    [JsonPropertyName("stripes"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int Stripes { get; set; }

    [JsonPropertyName("data_stripes"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public int DataStripes { get; set; }
}

/// <summary>
/// JSON output of lsblk -J -b.
/// </summary>
public class BlockDeviceList
{
    [JsonPropertyName("blockdevices")] public List<BlockDevice> BlockDevices { get; set; } = new();
}

public class BlockDevice
{
    [JsonPropertyName("path")] public string Path { get; set; } = string.Empty;

    [JsonPropertyName("type")] public string? Type { get; set; }

    [JsonPropertyName("size"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long Size { get; set; }

    [JsonPropertyName("vendor")] public string? Vendor { get; set; }

    [JsonPropertyName("model")] public string? Model { get; set; }

    [JsonPropertyName("serial")] public string? Serial { get; set; }

    /// <summary>
    /// Read as a JSON boolean, with no string handling as the numeric fields have.
    /// </summary>
    [JsonPropertyName("hotplug")] public bool HotPlug { get; set; }

    [JsonPropertyName("fstype")] public string? FileSystemType { get; set; }

    /// <summary>
    /// Nullable, so a device without a file system keeps null instead of 0.
    /// </summary>
    [JsonPropertyName("fsused"), JsonNumberHandling(JsonNumberHandling.AllowReadingFromString)]
    public long? FileSystemUsed { get; set; }

    /// <summary>
    /// Both the list and its entries may be null, so callers must check each entry.
    /// </summary>
    [JsonPropertyName("mountpoints")] public List<string?>? MountPoints { get; set; }

    /// <summary>
    /// The same type nests, so a disk's partitions appear here with their own paths and file system
    /// types.
    /// </summary>
    [JsonPropertyName("children")] public List<BlockDevice>? Children { get; set; }
}

/// <summary>
/// JSON output of smartctl -H -j.
/// </summary>
public class SmartctlOutput
{
    /// <summary>
    /// Null when the output has no "smart_status" object, which callers must tell apart from a
    /// failed check.
    /// </summary>
    [JsonPropertyName("smart_status")] public SmartStatus? Status { get; set; }
}

public class SmartStatus
{
    [JsonPropertyName("passed")] public bool Passed { get; set; }
}
