using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Setup;

/// <summary>
/// The setup stages rise in setup order, so a later stage compares greater, e.g. Finished 7 &gt;
/// NetworkConfigured 2. The installer shows the step that follows the stage reached.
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
    Finished = 7,
    /// <summary>
    /// No stage reached yet: the installer starts with the working mode. Numbered after the
    /// stages so 0..7 stay those of HostDefinition's ENodeConfigurationStatus.
    /// </summary>
    Empty = 8
}
