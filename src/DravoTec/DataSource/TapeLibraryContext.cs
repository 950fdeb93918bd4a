/*
 * Tracks the tape library's load state for the UI by polling the API while the session is logged
 * in, and exposes load and unload actions. Every state change goes through the Status setter,
 * which derives the status text and whether loading or unloading is currently allowed. The login
 * check reaches the session through the owning storage context and its parent.
 */
using NLog;
using ReactiveUI;
using CyriNor;
using CyriNor.DataObjects.Tape;

namespace DravoTec.DataSource;

public class TapeLibraryContext : ReactiveObject, IDisposable
{
  private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
  private readonly EldalinUnifiedProtectionClient _apiClient;
  private readonly CancellationTokenSource _cancellationTokenSource;
  private readonly CancellationToken _cancellationToken;
  private readonly Task _monitorTask;
  private ETapeFilesystemState _tapeLibraryState;
  private bool _isReadyToLoad;
  private bool _isReadyToUnload;
  private string _statusText = string.Empty;

  public TapeLibraryContext(EldalinUnifiedProtectionClient apiClient, StorageContext storageContext, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(apiClient);
    ArgumentNullException.ThrowIfNull(storageContext);
    
    _apiClient = apiClient;
    // Linked so Dispose can stop this loop alone, while the caller's token still stops it as well.
    _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    _cancellationToken = _cancellationTokenSource.Token;
    Parent = storageContext;
    _monitorTask = Task.Run(monitor, cancellationToken);
  }
  
  private async Task monitor()
  {
    while (!_cancellationToken.IsCancellationRequested)
    {
      // Any missing link in the parent chain counts as logged out.
      var isLoggedIn = Parent?.Parent?.Session?.IsLoggedIn ?? false;
      try
      {
        if (isLoggedIn)
          await updateTapeLibraryState();
      }
      catch (OperationCanceledException)
      {
        break;
      }
      catch (Exception e)
      {
        _logger.Error(e, e.Message);
      }
      // Same timing as the storage loop: 60 seconds when logged in, one second otherwise.
      // Cancellation during the delay ends the task.
      await Task.Delay(isLoggedIn ? 60_000 : 1_000, _cancellationToken);
    }
  }


  public StorageContext Parent { get; set; }

  public ETapeFilesystemState Status
  {
    get => _tapeLibraryState;
    set
    {
      // Both flags are cleared first, so at most one is true afterwards: Loaded enables unload,
      // Unloaded enables load, and every other state enables neither.
      IsReadyToLoad = false;
      IsReadyToUnload = false;

      switch (value)
      {
        case ETapeFilesystemState.Loaded:
          StatusText = "Tape library is loaded";
          IsReadyToUnload = true;
          break;
        case ETapeFilesystemState.Unloaded:
          StatusText = "Tape library is unloaded";
          IsReadyToLoad = true;
          break;
        case ETapeFilesystemState.Unknown:
          StatusText = "Tape library state is unknown";
          break;
        case ETapeFilesystemState.NotConfigured:
          StatusText = "Tape library is not configured";
          break;
        case ETapeFilesystemState.Loading:
          StatusText = "Loading tape library...";
          break;
        case ETapeFilesystemState.Unloading:
          StatusText = "Unloading tape library...";
          break;
        default:
          // An unrecognized value throws after the flags were cleared but before the state is
          // stored.
          throw new ArgumentOutOfRangeException(nameof(value), value, null);
      }
      
      
      // The state is stored last, so the text and flags are already current when its change
      // notification fires.
      this.RaiseAndSetIfChanged(ref _tapeLibraryState, value);
    }
  }

  public void Dispose()
  {
    _cancellationTokenSource.Cancel();
  }
  
  private async Task updateTapeLibraryState()
  {
    var state = await _apiClient.GetLibraryStateAsync();
    // The comparison runs on the polling thread; only a real change is marshalled to the UI
    // thread, so unchanged polls raise no notifications.
    if (state != Status)
      await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() => Status = state);
  }

  public bool IsReadyToLoad
  {
    get => _isReadyToLoad;
    set => this.RaiseAndSetIfChanged(ref _isReadyToLoad, value);
  }

  public bool IsReadyToUnload
  {
    get => _isReadyToUnload;
    set => this.RaiseAndSetIfChanged(ref _isReadyToUnload, value);
  }

  public string StatusText
  {
    get => _statusText;
    set => this.RaiseAndSetIfChanged(ref _statusText, value);
  }

  public async Task LoadLibraryAsync()
  {
    try
    {
      var state = await _apiClient.LoadLibraryAsync();
      // The returned state goes through the setter, so the flags update right away instead of at
      // the next poll.
      Status = state;
    }
    catch (Exception e)
    {
      _logger.Error(e, e.Message);
      // Unknown leaves both actions disabled until a later poll reports another state.
      Status = ETapeFilesystemState.Unknown;
    }
  }

  public async Task UnloadLibraryAsync()
  {
    try
    {
      var state = await _apiClient.UnloadLibraryAsync();
      Status = state;
    }
    catch (Exception e)
    {
      _logger.Error(e, e.Message);
      Status = ETapeFilesystemState.Unknown;
    }
  }
  
}
