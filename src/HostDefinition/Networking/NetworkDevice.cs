/*
 * Full device view: adds description, type, MAC address, operational state, optional bond settings
 * and optional IP configuration to the id and name.
 */
using System.Net.NetworkInformation;

namespace HostDefinition.Networking;

public class NetworkDevice : NetworkDeviceShort
{
    public string Description { get; set; } = string.Empty;

    public EDeviceType Type { get; set; }

    public string MacAddress { get; set; } = string.Empty;

    public OperationalStatus Status { get; set; } = OperationalStatus.Unknown;

    public NetworkBonding? Bonding { get; set; }

    public NetworkConfiguration? Configuration { get; set; }
}
