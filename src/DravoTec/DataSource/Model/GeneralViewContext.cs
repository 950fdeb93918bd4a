using Avalonia.Threading;
using ReactiveUI;
using System.Diagnostics.CodeAnalysis;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents the context for the general view, managing state for connection availability,
/// visibility toggles for various components, and background monitoring.
/// </summary>
public class GeneralViewContext : ReactiveObject
{
    private readonly CyriNor.EldalinUnifiedProtectionClient _apiClient;
    private readonly CancellationToken _cancellationToken;
    private bool _isConnectionAvailable;
    private bool _isNetworkSettingsVisible;
    private bool _isStorageSettingsVisible;

    // Background task for periodic checks regarding setup and session
    private readonly Task _monitor;

    /// <summary>
    /// Gets or sets a value indicating whether the connection is available.
    /// </summary>
    public bool IsConnectionAvailable
    {
        get => _isConnectionAvailable;
        set => this.RaiseAndSetIfChanged(ref _isConnectionAvailable, value);
    }

    /// <summary>
    /// The dashboard is the screen shown first.
    /// </summary>
    private bool _isDashboardVisible = true;

    /// <summary>
    /// Gets or sets a value indicating whether the dashboard is visible.
    /// </summary>
    public bool IsDashboardVisible
    {
        get => _isDashboardVisible;
        set
        {
            // Showing one screen hides the other two, so at most one of dashboard, network and
            // storage is visible. Setting false hides only this one and may leave none visible.
            if (value)
            {
                // The sibling setters only clear flags when given false, so these calls do not
                // recurse back here.
                IsNetworkSettingsVisible = false;
                IsStorageSettingsVisible = false;
            }
            
            this.RaiseAndSetIfChanged(ref _isDashboardVisible, value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the network settings are visible.
    /// </summary>
    public bool IsNetworkSettingsVisible
    {
        get => _isNetworkSettingsVisible;
        set
        {
            if (value)
            {
                IsStorageSettingsVisible = false;
                IsDashboardVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isNetworkSettingsVisible, value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the storage settings are visible.
    /// </summary>
    public bool IsStorageSettingsVisible
    {
        get => _isStorageSettingsVisible;
        set
        {
            if (value)
            {
                IsNetworkSettingsVisible = false;
                IsDashboardVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isStorageSettingsVisible, value);
        }
    }

    private bool _isControlViewVisible;

    /// <summary>
    /// Gets or sets a value indicating whether the control view is visible.
    /// </summary>
    public bool IsControlViewVisible
    {
        get => _isControlViewVisible;
        set => this.RaiseAndSetIfChanged(ref _isControlViewVisible, value);
    }

    private bool _isInstallerViewVisible;

    /// <summary>
    /// Gets or sets a value indicating whether the installer view is visible.
    /// </summary>
    public bool IsInstallerViewVisible
    {
        get => _isInstallerViewVisible;
        set => this.RaiseAndSetIfChanged(ref _isInstallerViewVisible, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GeneralViewContext"/> class with the specified cancellation token.
    /// </summary>
    public GeneralViewContext(CyriNor.EldalinUnifiedProtectionClient apiClient, AppContext appContext, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(apiClient);
        Parent = appContext;
        _apiClient = apiClient;
        _cancellationToken = cancellationToken;
        // Start monitoring in the background
        _monitor = Task.Run(monitor, cancellationToken);
    }

    /// <summary>
    /// Gets or sets the parent context associated with this instance.
    /// </summary>
    public AppContext Parent { get; set; }

    /// <summary>
    /// Continuously monitors the state of the system and updates the user interface accordingly,
    /// maintaining a delay between checks while the operation is not cancelled.
    /// </summary>
    [SuppressMessage("csharpsquid", "S2589")]
    private async Task monitor()
    {
        // Unlike the task monitor, there is no catch; a cancelled delay ends the task with an
        // OperationCanceledException.
        while (!_cancellationToken.IsCancellationRequested)
        {
            // Control view needs a ready node and a logged-in session; a null Setup or Session
            // counts as not ready or not logged in.
            await Dispatcher.UIThread.InvokeAsync(() => IsControlViewVisible  = Parent.Setup?.NodeStatus == CyriNor.DataObjects.Setup.ENodeStatus.Finished && Parent.Session?.IsLoggedIn == true);
            // A missing Setup counts as not ready, so a logged-in user sees the installer until
            // setup status is known.
            await Dispatcher.UIThread.InvokeAsync(() => IsInstallerViewVisible = Parent.Setup?.NodeStatus != CyriNor.DataObjects.Setup.ENodeStatus.Finished && Parent.Session?.IsLoggedIn == true);

            // These flags are set on the UI thread every second.
            await Task.Delay(1000, _cancellationToken);
        }
    }
}
