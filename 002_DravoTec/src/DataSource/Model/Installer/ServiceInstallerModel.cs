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
	public async Task ConfigureServices(string licenseKey)
	{
		// IsInProgress is set on the UI thread because a view binds to it.
		await Dispatcher.UIThread.InvokeAsync(() => IsInProgress = true);

		await _api.SetupServicesAsync(new ServiceSetupRequest
		{
			LicenseKey = licenseKey
		});
	}
}
