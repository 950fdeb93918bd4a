/*
 * Network access states; Unknown is 0, the value an unset field reads as.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Network;

public enum ENetworkAccessStatus
{
    Unknown = 0,
    Connected = 1,
    Disconnected = 2,
    DemilitarizedZone = 3
}
