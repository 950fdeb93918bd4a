/*
 * Describes a mobile device by its id, its platform and an optional name.
 */
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects.Mobile;

public class MobileDeviceDto
{
    public Guid Id { get; set; }
    public EDevicePlatform Platform { get; set; }
    public string? Name { get; set; }
}
