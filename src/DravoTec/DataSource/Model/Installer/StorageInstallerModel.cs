/*
 * Keeps a live list of the node's uninitialized physical disks and lets the user pick disks and a
 * RAID level for storage setup. The constructor starts a loop that fetches the disk list every 10
 * seconds and merges it into Devices on the UI thread. Devices hooks a selection handler onto each
 * device it holds. Any change of IsSelected rebuilds RaidOptions from the number of selected
 * disks. CreateStorage sends the chosen level and disk paths and raises HasFailed if the node
 * refuses.
 */
using System.Collections.ObjectModel;
using Avalonia.Threading;
using ReactiveUI;
using CyriNor;
using CyriNor.DataObjects.Setup;
using CyriNor.DataObjects.Storage;

namespace DravoTec.DataSource.Model.Installer;

public class StorageInstallerModel : ReactiveObject
{
	private readonly EldalinUnifiedProtectionClient _api;
	private readonly CancellationToken _cancellationToken;
	private Dictionary<int, string> _raidOptions = new();
	private int _raidLevel;
	private Task? _monitor;

	public StorageInstallerModel(EldalinUnifiedProtectionClient api, SetupContext parent,
		CancellationToken cancellationToken)
	{
		ArgumentNullException.ThrowIfNull(api);
		ArgumentNullException.ThrowIfNull(parent);

		Parent = parent;
		_api = api;
		_cancellationToken = cancellationToken;
		// Parent and _cancellationToken are assigned first because the loop reads both as soon as
		// it runs.
		_monitor = Task.Run(monitor, cancellationToken);

		// Hooking each item lets a selection change on any disk reach Device_PropertyChanged,
		// including disks added later by the poll; removed disks are unhooked.
		Devices.CollectionChanged += (s, e) =>
		{
			if (e.NewItems != null)
				foreach (StorageDeviceModel item in e.NewItems)
					item.PropertyChanged += Device_PropertyChanged;

			if (e.OldItems != null)
				foreach (StorageDeviceModel item in e.OldItems)
					item.PropertyChanged -= Device_PropertyChanged;

			// A selected disk that goes away changes the selection, so RaidOptions is rebuilt too.
			if (e.OldItems?.Cast<StorageDeviceModel>().Any(d => d.IsSelected) == true)
				Device_PropertyChanged(this, new(nameof(StorageDeviceModel.IsSelected)));
			// NumberOfDisks is computed, so bindings only update when told.
			this.RaisePropertyChanged(nameof(NumberOfDisks));
		};
	}
	public SetupContext  Parent { get; set; }
	public ObservableCollection<StorageDeviceModel> Devices
	{
		get => _devices;
		set => this.RaiseAndSetIfChanged(ref _devices, value);
	}
	public Dictionary<int, string> RaidOptions
	{
		get => _raidOptions;
		set => this.RaiseAndSetIfChanged(ref _raidOptions, value);
	}
	public int NumberOfDisks => Devices.Count(d => d.IsSelected);
	public int RaidLevel
	{
		get => _raidLevel;
		set => this.RaiseAndSetIfChanged(ref _raidLevel, value);
	}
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

	private ObservableCollection<StorageDeviceModel> _devices = new();
	private bool _isInProgress;
	private bool _hasFailed;

	/// <summary>
	/// Polls the disk list every 10 seconds until cancelled or until the node status is
	/// StorageConfigured or Finished.
	/// </summary>
	private async Task monitor()
	{
		while (!_cancellationToken.IsCancellationRequested)
		{
			try
			{
				// Polling ends for good once the node reports storage configured or finished.
				if (Parent?.NodeStatus is ENodeStatus.StorageConfigured or ENodeStatus.Finished)
					break;

				await synchronizeDiskDevices();
			}
			catch (OperationCanceledException)
			{
				break;
			}
			catch (Exception ex)
			{
				_logger.Error(ex);
			}

			await Task.Delay(10000, _cancellationToken);
		}
	}

	public async Task CreateStorage(int raidLevel, IEnumerable<string>? disks)
	{
		await Dispatcher.UIThread.InvokeAsync(() => { IsInProgress = true; HasFailed = false; });

		try
		{
			await _api.SetupStorageAsync(new StorageSetupRequest
			{
				RaidLevel = raidLevel,
				Devices = disks
			});
		}
		catch (Exception ex)
		{
			// The node refuses the request (e.g. no disk chosen): the form comes back and says so.
			_logger.Error(ex, ex.Message);
			await Dispatcher.UIThread.InvokeAsync(() => { IsInProgress = false; HasFailed = true; });
		}
	}

	private async Task synchronizeDiskDevices()
	{
		var devices = (await _api.ListPhysicalDisksAsync()).ToList();
		// Initialized disks are never offered, and their paths are left out of the keep-list used
		// below.
		var unconfiguredDisks = devices.Where(d => !d.IsInitialized).ToArray();
		var unconfiguredDiskPaths = unconfiguredDisks.Select(d => d.Path).ToArray();

		await Dispatcher.UIThread.InvokeAsync(() =>
		{
			foreach (var disk in unconfiguredDisks)
			{
				// Entries are matched by Path, so an existing entry keeps its IsSelected state and
				// only SmartOk is refreshed.
				var item = Devices.FirstOrDefault(d => d.Path == disk.Path);
				if (item == null)
				{
					Devices.Add(new StorageDeviceModel(disk));
				}
				else
				{
					item.SmartOk = disk.SmartOk;
				}
			}

			// ToArray takes a snapshot, because removing from Devices while enumerating it would
			// throw.
			foreach (var item in Devices.Where(d => !unconfiguredDiskPaths.Contains(d.Path)).ToArray())
			{
				Devices.Remove(item);
			}
		});
	}

	private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

	private void Device_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName != nameof(StorageDeviceModel.IsSelected))
			return;

		// For example, 3 selected disks give maxLevel 5, so RaidOptions holds 0, 1 and 5 and
		// RaidLevel becomes 5. With 4 or more disks, 6 and 10 are allowed too, while 0 or 1 disk
		// leaves only No RAID.
		int maxLevel = NumberOfDisks switch
		{
			>= 4 => 10,
			>= 3 => 5,
			>= 2 => 1,
			_ => 0
		};

		var filtered = new Dictionary<int, string>
		{
			[0] = "No RAID",
			[1] = "RAID 1",
			[5] = "RAID 5",
			[6] = "RAID 6",
			[10] = "RAID 10"
		}.Where(k => k.Key <= maxLevel);

		RaidOptions = filtered.ToDictionary(k => k.Key, k => k.Value);

		this.RaisePropertyChanged(nameof(NumberOfDisks));
		// Each selection change resets the choice to the highest allowed level, replacing any
		// earlier pick.
		RaidLevel = maxLevel;
	}
}
