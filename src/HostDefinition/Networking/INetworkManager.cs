namespace HostDefinition.Networking;

/// <summary>
/// Exposes methods to manage network configuration on server. This operations are transactional
/// and operation is performed when CommitAsync is awaited.
/// 
/// Use RollbackAsync to restore previous config if not commited.
/// </summary>
public interface INetworkManager : IDisposable
{
    /// <summary>
    /// Changes through these methods take effect only when CommitAsync completes.
    /// </summary>
    Task<IEnumerable<NetworkDevice>> GetNetworkDevicesAsync(CancellationToken cancellationToken = default);

    Task<NetworkDevice> GetNetworkDeviceAsync(Guid id, CancellationToken cancellationToken = default);

    Task<NetworkDevice> CreateNetworkDeviceAsync(EDeviceType type, CancellationToken cancellationToken = default);

    Task<NetworkDevice> UpdateNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default);

    Task DeleteNetworkDeviceAsync(NetworkDevice device, CancellationToken cancellationToken = default);

    Task CommitAsync(CancellationToken cancellationToken = default);

    Task RollbackAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Like CommitAsync, but the configuration is kept across a reboot.
    /// </summary>
    Task SaveAsync(CancellationToken cancellationToken = default);
}
