using System.ComponentModel;

namespace HostDefinition.Storage;

/// <summary>
/// Values are binary literals, not RAID numbers; the Description text carries the RAID number shown
/// to users.
/// </summary>
public enum ERaidLevel
{
    /// <summary>
    /// Unknown value reserved for initialization.
    /// </summary>
    Unknown = -1,

    /// <summary>
    /// Data divided into blocks; no redundancy or parity
    /// </summary>
    [Description("Striping (RAID 0)")]
    Striping = 0b00,

    /// <summary>
    /// Identical data written on two or more hard drives; provides redundancy
    /// </summary>
    [Description("Mirroring (RAID 1)")]
    Mirroring = 0b01,

    /// <summary>
    /// Data and parity (single mathematical relationship) is striped across the blocks; provides redundancy; single protection against drive failure
    /// </summary>
    [Description("Striped Parity (RAID 5)")]
    StripedParity = 0b101,

    /// <summary>
    /// Data and parity (two separate mathematical relationships) is striped across different disks; provides redundancy; protects against dual drive failure
    /// </summary>
    [Description("Dual Parity (RAID 6)")]
    DualParity = 0b110,

    /// <summary>
    /// Identical data on two or more sets of disks striped together; provides redundancy.
    /// </summary>
    [Description("Mirrored Striping (RAID 10)")]
    MirroredStriping = 0b1010,
}
