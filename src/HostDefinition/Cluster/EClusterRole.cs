/*
 * Role of a node in the cluster; Cluster.MasterNodes filters on Master.
 */
namespace HostDefinition.Cluster;

public enum EClusterRole
{
    Unspecified = 0,

    Master = 1,

    Slave = 2,

    Storage = 3,
}
