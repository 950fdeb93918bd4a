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

    /// <summary>
    /// Any adapter that is neither Ethernet nor wireless (loopback, tunnel, dial-up, unknown kind).
    /// </summary>
    Virtual = 7,
}
