/*
 * Bond mode plus its member devices, referenced by id and name.
 */
namespace HostDefinition.Networking;

public class NetworkBonding
{
    public EBondingMode Mode { get; set; }

    public IEnumerable<NetworkDeviceShort> Devices { get; set; } = new List<NetworkDeviceShort>();
}
