using HostDefinition.Cluster;

namespace ManagementServiceControl;

/// <summary>
/// Eldalin One's view of the node, built once at startup from the shared node instance.
/// </summary>
public class EldalinOne
{
    public EldalinOne(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        Node = node;
    }

    public IClusterNode Node { get; }
}
