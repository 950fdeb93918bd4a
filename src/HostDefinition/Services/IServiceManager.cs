namespace HostDefinition.Services;

/// <summary>
/// Manages service definitions and lifecycle on a node; lookups work by id or by unique name.
/// </summary>
public interface IServiceManager : IDisposable
{
    /// <summary>
    /// Creates a new service on the node.
    /// </summary>
    /// <param name="service">The desired service to be created.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that returns the created service.</returns>
    Task<Service> CreateServiceAsync(Service service, CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete specified service from the node.
    /// </summary>
    /// <param name="id">Unique service ID.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that onlt notifies upon finish - no value.</returns>
    Task DeleteServiceAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the collection of services from the node.
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    IAsyncEnumerable<Service> GetServicesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the service by its unique ID.
    /// </summary>
    /// <param name="id">Service unique ID.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that represents Service.</returns>
    Task<Service> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the service by its unique name.
    /// </summary>
    /// <param name="name">Service unique name.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that represents Service.</returns>
    Task<Service> GetServiceAsync(string name, CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates specified service.
    /// </summary>
    /// <param name="service">Service to be updated.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task that resulting to updated service.</returns>
    Task<Service> UpdateServiceAsync(Service service, CancellationToken cancellationToken = default);

    /// <summary>
    /// Start, stop, restart, enable and disable act on a service chosen by id.
    /// </summary>
    Task StartServiceAsync(Guid id, CancellationToken cancellationToken = default);

    Task StopServiceAsync(Guid id, CancellationToken cancellationToken = default);

    Task RestartServiceAsync(Guid id, CancellationToken cancellationToken = default);

    Task EnableServiceAsync(Guid id, CancellationToken cancellationToken = default);

    Task DisableServiceAsync(Guid id, CancellationToken cancellationToken = default);

    /// <summary>
    /// Lets callers check for a local image before calling ImportDockerImageAsync.
    /// </summary>
    Task<bool> IsImageAvailableAsync(string containerImage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Imports docker image from host filepath.
    /// </summary>
    /// <param name="path">Absolute file path.</param>
    /// <param name="cancellationToken"></param>
    /// <returns>A task.</returns>
    Task ImportDockerImageAsync(string path, CancellationToken cancellationToken);
}
