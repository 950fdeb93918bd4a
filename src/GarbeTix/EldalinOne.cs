using HostDefinition.Cluster;

namespace ManagementServiceControl;

/// <summary>
/// Eldalin One's view of the node, built once at startup from the shared node instance.
/// </summary>
public class EldalinOne
{
    private readonly IClusterNode _node;

    public EldalinOne(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);
        _node = node;
    }
}
