/*
 * Sends a licence key to the node to set up its services, and exposes progress and failure flags
 * for the installer form to bind to. ConfigureServices sets IsInProgress and clears HasFailed
 * before the call. Only a failed call turns those flags back, so the form reappears with an error.
 */
using Avalonia.Threading;
using ReactiveUI;
using CyriNor;
using CyriNor.DataObjects.Setup;

namespace DravoTec.DataSource.Model.Installer;

public class ServiceInstallerModel : ReactiveObject
{
	private readonly EldalinUnifiedProtectionClient _api;
	private bool _isInProgress;
	public string LicenseKey
	{
		get => _licenseKey;
		set => this.RaiseAndSetIfChanged(ref _licenseKey, value);
	}
	private string _licenseKey = string.Empty;

	public ServiceInstallerModel(EldalinUnifiedProtectionClient api, SetupContext parent,
		CancellationToken cancellationToken = default)
	{
		ArgumentNullException.ThrowIfNull(api);
		ArgumentNullException.ThrowIfNull(parent);
		_api = api;
		Parent = parent;
	}
	public SetupContext Parent { get; set; }
	public bool IsInProgress
	{
		get => _isInProgress;
		set => this.RaiseAndSetIfChanged(ref _isInProgress, value);
	}
	public bool HasFailed
	{
		get => _hasFailed;
		set => this.RaiseAndSetIfChanged(ref _hasFailed, value);
	}
	private bool _hasFailed;

	public async Task ConfigureServices(string licenseKey)
	{
		// ReactiveUI property changes feed Avalonia bindings, which must be updated on the UI
		// thread, so the flags go through the dispatcher.
		await Dispatcher.UIThread.InvokeAsync(() => { IsInProgress = true; HasFailed = false; });

		try
		{
			// The licenseKey argument is what gets sent, not the LicenseKey property.
			await _api.SetupServicesAsync(new ServiceSetupRequest
			{
				LicenseKey = licenseKey
			});
		}
		catch (Exception ex)
		{
			// The node refuses the request (e.g. no licence key) or cannot be reached: the form comes back and says so.
			_logger.Error(ex, ex.Message);
			await Dispatcher.UIThread.InvokeAsync(() => { IsInProgress = false; HasFailed = true; });
		}
	}

	private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();
}
