/*
 * Drives the node setup screens from the status the server reports. A background loop started in
 * the constructor runs every 10 seconds. It reads the current NodeStatus on the UI thread, asks
 * the server for the node's status and, when the two differ, posts the new value back to the UI
 * thread. Setting NodeStatus turns on the screen for the next setup step. Each of the six screen
 * flags, when set true, clears the other five, so at most one setup screen is shown at a time. In
 * this class the screens change only through a new status, and the loop stops once Finished has
 * been read or the token is cancelled.
 */
using Avalonia.Threading;
using ReactiveUI;
using CyriNor;
using CyriNor.DataObjects.Setup;
using CyriNor.DataObjects.System;
using DravoTec.DataSource.Model.Installer;

namespace DravoTec.DataSource;

public class SetupContext : ReactiveObject, IDisposable
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
    private readonly EldalinUnifiedProtectionClient _api;
    private readonly CancellationToken _cancellationToken;
    private readonly Task _monitor;

    public SetupContext(EldalinUnifiedProtectionClient api, AppContext appContext,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(api);
        ArgumentNullException.ThrowIfNull(appContext);

        _api = api;
        _cancellationToken = cancellationToken;

        // The monitor starts before Parent and the installer models are assigned; it uses neither
        // of them.
        _monitor = Task.Run(monitor, cancellationToken);
        Parent = appContext;

        // Both installer models get the same client and token, plus a reference back to this
        // context.
        StorageInstaller = new StorageInstallerModel(api, this, cancellationToken);
        ServiceInstaller = new ServiceInstallerModel(api, this, cancellationToken);
    }

    public async Task FinalizeInitialization()
    {
        // This is set synchronously on the calling thread before the request is sent.
        IsInProgress = true;
        // The click handler blocks the UI thread on this task, so the rest must not resume there.
        await _api.FinalizeSetupAsync().ConfigureAwait(false);
    }

    public void Dispose()
    {
    }

    private ENodeStatus _nodeStatus = ENodeStatus.Unknown;

    private bool _isNetworkSettingsVisible;
    private bool _isConfigurationFinished;
    private bool _isStorageSettingsVisible;
    private bool _isServiceSettingsVisible;
    private bool _isWorkingModeSelectorVisible;
    private bool _isServiceImagesLoadingVisible;
    private bool _isInProgress;
    private bool _isModeSelectorButtonVisible;

    public ENodeStatus NodeStatus
    {
        get { return _nodeStatus; }
        // The switch runs before the value is stored, so the screen is set again even when the
        // same status is assigned twice. The NodeStatus change notification comes after the screen
        // flags.
        set
        {
            // Each stage reached shows exactly one setup screen, the step that follows it; statuses
            // not listed leave the current screen as it is.
            switch (value)
            {
                case ENodeStatus.Empty:
                    IsWorkingModeSelectorVisible = true;
                    break;
                case ENodeStatus.WorkingModeSelected:
                    IsNetworkSettingsVisible = true;
                    break;
                case ENodeStatus.NetworkConfigured:
                    IsStorageSettingsVisible = true;
                    break;
                case ENodeStatus.ClusterConfigured:
                    IsServiceSettingsVisible = true;
                    break;
                case ENodeStatus.ServicesConfigured:
                    IsServiceImagesLoadingVisible = true;
                    break;
                case ENodeStatus.ServicesInstalled:
                    IsConfigurationFinished = true;
                    break;
            }

            this.RaiseAndSetIfChanged(ref _nodeStatus, value);
        }
    }


    public bool IsWorkingModeSelectorVisible
    {
        get { return _isWorkingModeSelectorVisible; }
        // The screen flags clear each other only when one is set true. Setting a flag false
        // changes nothing else, and that is also what keeps these setters from calling each other
        // without end.
        set
        {
            if (value)
            {
                IsNetworkSettingsVisible = false;
                IsStorageSettingsVisible = false;
                IsServiceSettingsVisible = false;
                IsServiceImagesLoadingVisible = false;
                IsConfigurationFinished = false;
            }

            this.RaiseAndSetIfChanged(ref _isWorkingModeSelectorVisible, value);
        }
    }

    public bool IsServiceImagesLoadingVisible
    {
        get { return _isServiceImagesLoadingVisible; }
        set
        {
            if (value)
            {
                IsWorkingModeSelectorVisible = false;
                IsNetworkSettingsVisible = false;
                IsStorageSettingsVisible = false;
                IsServiceSettingsVisible = false;
                IsConfigurationFinished = false;
            }

            this.RaiseAndSetIfChanged(ref _isServiceImagesLoadingVisible, value);
        }
    }

    public bool IsNetworkSettingsVisible
    {
        get { return _isNetworkSettingsVisible; }
        set
        {
            if (value)
            {
                IsStorageSettingsVisible = false;
                IsServiceSettingsVisible = false;
                IsConfigurationFinished = false;
                IsWorkingModeSelectorVisible = false;
                IsServiceImagesLoadingVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isNetworkSettingsVisible, value);
        }
    }

    public bool IsStorageSettingsVisible
    {
        get { return _isStorageSettingsVisible; }
        set
        {
            if (value)
            {
                IsNetworkSettingsVisible = false;
                IsServiceSettingsVisible = false;
                IsConfigurationFinished = false;
                IsWorkingModeSelectorVisible = false;
                IsServiceImagesLoadingVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isStorageSettingsVisible, value);
        }
    }

    public bool IsServiceSettingsVisible
    {
        get { return _isServiceSettingsVisible; }
        set
        {
            if (value)
            {
                IsNetworkSettingsVisible = false;
                IsStorageSettingsVisible = false;
                IsConfigurationFinished = false;
                IsWorkingModeSelectorVisible = false;
                IsServiceImagesLoadingVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isServiceSettingsVisible, value);
        }
    }

    public bool IsConfigurationFinished
    {
        get { return _isConfigurationFinished; }
        set
        {
            if (value)
            {
                IsNetworkSettingsVisible = false;
                IsStorageSettingsVisible = false;
                IsServiceSettingsVisible = false;
                IsWorkingModeSelectorVisible = false;
                IsServiceImagesLoadingVisible = false;
            }

            this.RaiseAndSetIfChanged(ref _isConfigurationFinished, value);
        }
    }


    // working mode selector
    public bool IsModeSelectorButtonVisible
    {
        get { return _isModeSelectorButtonVisible; }
        set { this.RaiseAndSetIfChanged(ref _isModeSelectorButtonVisible, value); }
    }

    // Installers
    public StorageInstallerModel StorageInstaller { get; }

    public ServiceInstallerModel ServiceInstaller { get; }

    public AppContext Parent { get; set; }

    /// <summary>
    /// FinalizeInitialization sets this flag; nothing in this class clears it.
    /// </summary>
    public bool IsInProgress
    {
        get { return _isInProgress; }
        set { this.RaiseAndSetIfChanged(ref _isInProgress, value); }
    }

    // Monitor actions

    private async Task monitor()
    {
        while (!_cancellationToken.IsCancellationRequested)
        {
            try
            {
                var status = ENodeStatus.Empty;
                // NodeStatus belongs to the UI thread, so it is read there. The Empty value above
                // is always overwritten by this read before it is used.
                await Dispatcher.UIThread.InvokeAsync(() => status = NodeStatus);

                // On the first cycle the server status is compared against Unknown, the initial
                // value, so any other status is posted at once.
                await refreshNodeStatusIfChanged(status);
                // This checks the status from before the refresh, so the loop exits one cycle
                // after Finished is posted.
                if (status == ENodeStatus.Finished)
                {
                    _logger.Info("Node is fully configured, exiting monitoring loop in SetupContext");
                    break;
                }
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception e)
            {
                // Other errors are logged, and the loop tries again after the usual delay.
                _logger.Error(e, e.Message);
            }

            // The delay sits outside the try, so a cancellation here ends the task as cancelled
            // instead of reaching the break above.
            await Task.Delay(10000, _cancellationToken);
        }
    }

    private async Task refreshNodeStatusIfChanged(ENodeStatus currentStatus)
    {
        var status = await _api.GetNodeStatusAsync();
        // An unchanged status posts nothing, so the screen flags are not touched on every poll.
        if (status == currentStatus)
        {
            return;
        }

        Dispatcher.UIThread.Post(() =>
        {
            // Apply UI changes.
            NodeStatus = status;

            _logger.Info("Node status changed to {0}", status);
        });
    }

    public async Task SetWorkingMode(EWorkingMode mode)
    {
        _logger.Info("Setting working mode to {0}", mode);
        // The button is hidden at once, before the server call. A failed call is only logged, as
        // its message without the stack trace, and leaves the button hidden.
        Dispatcher.UIThread.Post(() => { IsModeSelectorButtonVisible = false; });

        try
        {
            // The connectivity test endpoint is sent along with the chosen mode. The screen moves
            // on only when the monitor later reads a new status from the server.
            await _api.SetWorkingModeAsync(
                mode,
                DravoTec.Helpers.Constants.ConnectivityTestEndpoint);
        }
        catch (Exception exception)
        {
            _logger.Error(exception.Message);
        }
    }
}
