namespace HostDefinition.Networking;

/// <summary>
/// Explicit values keep stored device types stable.
/// </summary>
public enum EDeviceType
{
    Unknown = 0,

    Ethernet = 1,

    Wifi = 2,

    Bridge = 3,

    Bonding = 4,

    Tunnel = 5,

    VirtualLocalAreaNetwork = 6,
}
