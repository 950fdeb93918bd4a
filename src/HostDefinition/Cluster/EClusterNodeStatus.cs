/*
 * Reachability of a cluster node, as exposed by IClusterNode.Status.
 */
namespace HostDefinition.Cluster;

public enum EClusterNodeStatus
{
    Offline,
    Online,
}
