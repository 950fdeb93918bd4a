/*
 * Groups nodes under a cluster id and name, and picks out the master nodes.
 */
namespace HostDefinition.Cluster;

public class Cluster
{
    public Guid Id { get; } = Guid.Empty;

    public string Name { get; } = string.Empty;

    public IEnumerable<IClusterNode> Nodes { get; } = Array.Empty<IClusterNode>();

    /// <summary>
    /// Re-evaluated on each enumeration, so it reflects role changes made on the nodes.
    /// </summary>
    public IEnumerable<IClusterNode> MasterNodes => Nodes.Where(n => n.Role == EClusterRole.Master);
}
