using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Setup;

/// <summary>
/// Values rise in setup order, so a later stage compares greater, e.g. Finished 7 &gt;
/// NetworkConfigured 2.
/// </summary>
public enum ENodeStatus
{
    Unknown = 0,
    WorkingModeSelected = 1,
    NetworkConfigured = 2,
    StorageConfigured = 3,
    ClusterConfigured = 4,
    ServicesConfigured = 5,
    ServicesInstalled = 6,
    Finished = 7
}
