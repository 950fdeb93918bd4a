namespace HostDefinition.Cluster;

/// <summary>
/// Setup stages in declared order; values after Unknown are implicit, so inserting one renumbers
/// the rest.
/// </summary>
public enum ENodeConfigurationStatus
{
    Unknown = 0,

    /// <summary>
    /// Working mode means that user selected role for current node.
    /// </summary>
    WorkingModeSelected,

    NetworkConfigured,

    StorageConfigured,

    ClusterConfigured,

    ServicesConfigured,

    ServicesInstalled,

    Finished,
}
