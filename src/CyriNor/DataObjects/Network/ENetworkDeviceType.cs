/*
 * Network device kinds; Unknown at 0 is what an unset value reads as.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Network;

public enum ENetworkDeviceType
{
    Unknown = 0,
    Ethernet = 1
}
