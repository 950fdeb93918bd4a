/*
 * Describes one cluster node: its identity, owning cluster, status and role, plus per-node
 * managers for network, disks, services and users. Status and ConfigurationStatus have no setter
 * here, while Name and Role can be set. Node settings are read and written as string key-value
 * pairs, with keys such as those in ConfigurationKey.
 */
using HostDefinition.Networking;
using HostDefinition.Services;
using HostDefinition.Storage;
using HostDefinition.UserManagement;

namespace HostDefinition.Cluster;

public interface IClusterNode
{
    Guid Id { get; }

    string Name { get; set; }

    string SerialNumber { get; }

    Cluster Cluster { get; }

    EClusterNodeStatus Status { get; }

    ENodeConfigurationStatus ConfigurationStatus { get; }

    EClusterRole Role { get; set; }

    INetworkManager NetworkManager { get; }

    IDiskManager DiskManager { get; }

    IServiceManager ServiceManager { get; }

    IUserManager UserManager { get; }

    CancellationToken CancellationToken { get; }

    Task RefreshNodeStatusAsync();

    Task RebootAsync();

    Task PowerOffAsync();

    Task<FileStream> GetFileAsync(string fileName);

    Task<string> GetConfigurationAsync(string key);

    Task SetConfigurationAsync(string key, string value);
}
