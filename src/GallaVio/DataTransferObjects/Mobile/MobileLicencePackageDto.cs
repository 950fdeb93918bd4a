/*
 * Mobile view of a licence package with its attached devices, package features, licences, type,
 * validity and version stamp. Unlike the long timestamps, CreationTimestamp is a DateTime while
 * ModificationTimestamp stays a long.
 */
using System;
using System.Collections.Generic;
using GallaVio.Licences.Enum;
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects.Mobile;

public sealed class MobileLicencePackageDto
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public bool IsBlocked { get; set; }
    public IEnumerable<MobileDeviceDto> AttachedDevices { get; set; } = null!;
    public IEnumerable<LicencePackageFeatureContainerDTO> PackageFeatures { get; set; } = null!;
    public IEnumerable<LicenceContainerDTO> Licences { get; set; } = null!;
    public ELicencePackageType PackageType { get; set; }
    public long ValidFrom { get; set; }
    public long ValidTo { get; set; }
    public DateTime CreationTimestamp { get; set; }
    public long ModificationTimestamp { get; set; }
    public string VersionStamp { get; set; } = null!;
    /// <summary>
    /// Get-only, and each instance starts with Android and IOS; the set itself stays mutable, so
    /// callers can still add or remove platforms.
    /// </summary>
    public HashSet<EDevicePlatform> Platforms { get; } = new() {EDevicePlatform.Android, EDevicePlatform.IOS};
}
