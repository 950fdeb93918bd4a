/*
 * Bundles one REST client shared by the general view, network, session, setup, storage and task
 * contexts, each of which also gets the app's cancellation token.
 */
using ReactiveUI;
using CyriNor;

namespace DravoTec.DataSource;

public class AppContext : ReactiveObject, IDisposable
{
    public AppContext(string apiUrl, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiUrl);
        _apiClient = new EldalinUnifiedProtectionClient(apiUrl);
        // Every sub-context except TaskContext also receives this object.
        Network = new NetworkContext(_apiClient, this, cancellationToken);
        Session = new SessionContext(_apiClient, this, cancellationToken);
        Setup = new SetupContext(_apiClient, this, cancellationToken);
        Storage = new StorageContext(_apiClient, this, cancellationToken);
        Task = new TaskContext(_apiClient, cancellationToken);
        General = new Model.GeneralViewContext(_apiClient, this, cancellationToken);
    }
    private readonly EldalinUnifiedProtectionClient _apiClient;
    
    public Model.GeneralViewContext General { get; }
    
    public NetworkContext Network { get; }
    
    public SessionContext Session { get; }
    
    public SetupContext Setup { get; }
    
    public StorageContext Storage { get; }
    
    public TaskContext Task { get; set; }

    /// <summary>
    /// Disposes only the shared client, which all sub-contexts hold.
    /// </summary>
    public void Dispose()
    {
        _apiClient.Dispose();
    }

    /// <summary>
    /// ShutdownAsync and RebootAsync just forward to the client's power-off and reboot calls.
    /// </summary>
    public async Task ShutdownAsync()
    {
        await _apiClient.PowerOffAsync();
    }
    
    public async Task RebootAsync()
    {
        await _apiClient.RebootAsync();
    }
}
