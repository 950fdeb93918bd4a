/*
 * Minimal device reference by id and name, also used for bond members.
 */
namespace HostDefinition.Networking;

public class NetworkDeviceShort
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
