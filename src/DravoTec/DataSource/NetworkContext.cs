/*
 * Keeps a reactive view of the node's network state in step with a remote API client, and passes
 * edit, commit, save, rollback and test-endpoint requests on to it. The constructor starts a
 * background loop. While the parent session is logged in, the loop polls every 10 seconds for
 * working mode, access status and the device list. Otherwise it polls every second for the node's
 * IP addresses only. Polled results are applied on the Avalonia UI thread, and devices are matched
 * by Id so that an existing entry is replaced only when its configuration changed. Edits set both
 * change flags; commit clears only the uncommitted flag, while save and revert clear both.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Runtime.CompilerServices;
using DravoTec;
using CyriNor;

namespace DravoTec.DataSource;

using CyriNor.DataObjects.Network;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using CyriNor.DataObjects.System;
using Avalonia.Threading;
using ReactiveUI;
using DravoTec.DataSource.Model;


public class NetworkContext : ReactiveUI.ReactiveObject, IDisposable
{
	private readonly EldalinUnifiedProtectionClient _apiClient;
	private readonly System.Threading.CancellationToken _cancellationToken;

	/// <summary>
	/// Linked to the caller's token, so either the caller's cancellation or Dispose stops the
	/// polling loop.
	/// </summary>
	private readonly System.Threading.CancellationTokenSource _cancellationTokenSource;

	private readonly Task _monitorTask;

	private ENetworkAccessStatus _networkAccessStatus;

	private bool _hasUncommittedChanges;

	private bool _hasUnsavedChanges;

	private bool _isNetworkConnected;

	private bool _isDmzNode;

	private static readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();


	/// <summary>
	/// Filled from the same API list as LocalAreaNetworks, so both hold the same devices, and a
	/// newly seen device is added to both as the same adapter instance.
	/// </summary>
	public ObservableCollection<NetworkAdapter> NetworkDevices { get; } = new ObservableCollection<NetworkAdapter>();

	public ObservableCollection<NetworkAdapter> LocalAreaNetworks { get; } = new ObservableCollection<NetworkAdapter>();

	public NetworkEditorModel NetworkEditor { get; } = new NetworkEditorModel();

	/// <summary>
	/// Refreshed only while the session is not logged in.
	/// </summary>
	public ObservableCollection<string> IpAddresses { get; } = [];


	public NetworkContext(EldalinUnifiedProtectionClient apiClient, AppContext appContext, System.Threading.CancellationToken cancellationToken)
	{

		ArgumentNullException.ThrowIfNull(apiClient);
		ArgumentNullException.ThrowIfNull(appContext);

		_apiClient = apiClient;
		_cancellationTokenSource = System.Threading.CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		_cancellationToken = _cancellationTokenSource.Token;

		// Assigned before the loop starts, because monitor reads Parent.Session on its first pass.
		Parent = appContext;

		this._monitorTask = Task.Run(monitor, cancellationToken);
	}

	public AppContext Parent { get; }

	public ENetworkAccessStatus NetworkAccessStatus
	{
		get
		{
			return _networkAccessStatus;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _networkAccessStatus, value);
		}
	}

	public bool IsNetworkConnected
	{
		get
		{
			return _isNetworkConnected;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _isNetworkConnected, value);
		}
	}

	public bool HasUncommittedChanges
	{
		get
		{
			return _hasUncommittedChanges;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _hasUncommittedChanges, value);
		}
	}

	public bool HasUnsavedChanges
	{
		get
		{
			return _hasUnsavedChanges;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _hasUnsavedChanges, value);
		}
	}

	public bool IsDmzNode
	{
		get
		{
			return _isDmzNode;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _isDmzNode, value);
		}
	}

	private async Task monitor()
	{
		while (!this._cancellationToken.IsCancellationRequested)
		{

			// Sampled once per pass; the same value picks both the refresh to run and the delay
			// that follows.
			var isLoggedIn = this.Parent?.Session?.IsLoggedIn == true;

			try
			{
				if (isLoggedIn)
				{
					await refreshNetworkStatusAndDevices();
				}
				else
				{
					await refreshNodeIpAddresses();
				}
			}
			catch (OperationCanceledException)
			{
				break;
			}
			catch (Exception e)
			{
				_logger.Error(e, e.Message);
			}

			// This wait sits outside the try, so a cancellation during it ends monitor by throwing
			// instead of reaching the break.
			await Task.Delay(isLoggedIn ? 10000 : 1000, _cancellationToken);

		}
	}

	private async Task refreshNetworkStatusAndDevices()
	{
		var workingMode = await _apiClient.GetWorkingModeAsync();

		var isDmzMode = (workingMode == EWorkingMode.DMZ);

		// Posted without awaiting it.
		Dispatcher.UIThread.Post(() =>
		{
			this.IsDmzNode = isDmzMode;
		});

		// Both refreshes run through the UI dispatcher because they change bound properties and
		// collections; status is awaited before devices.
		await Dispatcher.UIThread.InvokeAsync(refreshNetworkStatus);
		await Dispatcher.UIThread.InvokeAsync(refreshNetworkDevices);
	}

	private async Task refreshNodeIpAddresses()
	{
		var ips = await _apiClient.GetIpAddressesAsync();

		await Dispatcher.UIThread.InvokeAsync(() =>
		{
			// A snapshot is taken with ToArray because removing items while enumerating
			// IpAddresses would throw. For example, current [A, B] with fetched [B, C] removes A,
			// then adds C, giving [B, C].
			foreach (var i in IpAddresses.Where(ip => !ips.Contains(ip)).ToArray())
			{
				IpAddresses.Remove(i);
			}

			foreach (var k in ips)
			{
				if (!IpAddresses.Contains(k))
				{
					IpAddresses.Add(k);
				}
			}
		});
	}

	private async Task refreshNetworkDevices()
	{
		// A null configuration is replaced with an empty one before merging or adding.
		var list = (await _apiClient.ListNetworkDevicesAsync()).Select(i =>
		{
			i.Configuration ??= new NetworkAdapterConfiguration();
			return i;
		}).ToList();

		var deviceIds = list.Select(n => n.Id).ToList();

		// remove removed devices
		this.NetworkDevices.Where(nd => !deviceIds.Contains(nd.Id)).ToList().ForEach((nd) =>
		{
			this.NetworkDevices.Remove(nd);
		});

		// Same pruning as above, for the LAN list.
		this.LocalAreaNetworks.Where(nd => !deviceIds.Contains(nd.Id)).ToList().ForEach((nd) =>
		{
			this.LocalAreaNetworks.Remove(nd);
		});

		foreach (var device in list)
		{
			// When no entry has this Id, FirstOrDefault yields null and IndexOf gives -1, which
			// sends the device to the add branch.
			var lanIndex = LocalAreaNetworks.IndexOf(LocalAreaNetworks.FirstOrDefault(n => n.Id.Equals(device.Id)));
			var isLanUpdated = false;
			if (lanIndex >= 0)
			{
				var existingLan = LocalAreaNetworks[lanIndex];

				// The merge changes the existing configuration in place. The entry is then swapped
				// for a new adapter with the same fields, and that assignment makes the collection
				// raise a Replace change that bindings react to.
				if (mergeConfiguration(existingLan.Configuration ?? new NetworkAdapterConfiguration(), device.Configuration ?? new NetworkAdapterConfiguration()))
				{
					_logger.Info("LAN device updated: {0}", device.Name);
					isLanUpdated = true;

					LocalAreaNetworks[lanIndex] = new NetworkAdapter
					{
						Id = existingLan.Id,
						Name = existingLan.Name,
						Type = existingLan.Type,
						PhysicalAddress = existingLan.PhysicalAddress,
						Configuration = existingLan.Configuration
					};
				}
			}
			else
			{
				_logger.Info("LAN device added: {0}", device.Name);

				LocalAreaNetworks.Add(device);
			}

			var deviceIndex = NetworkDevices.IndexOf(NetworkDevices.FirstOrDefault(n => n.Id.Equals(device.Id)));
			if (deviceIndex >= 0)
			{
				var existingDevice = NetworkDevices[deviceIndex];

				// Both lists share the adapter's configuration, which the LAN merge above may already
				// have updated, so that update counts as a change here too.
				if (mergeConfiguration(existingDevice.Configuration ?? new NetworkAdapterConfiguration(), device.Configuration ?? new NetworkAdapterConfiguration()) || isLanUpdated)
				{
					_logger.Info("Network device updated: {0}", device.Name);

					NetworkDevices[deviceIndex] = new NetworkAdapter
					{
						Id = existingDevice.Id,
						Name = existingDevice.Name,
						Type = existingDevice.Type,
						PhysicalAddress = existingDevice.PhysicalAddress,
						Configuration = existingDevice.Configuration
					};
				}
			}
			else
			{
				_logger.Info("Network device added: {0}", device.Name);

				NetworkDevices.Add(device);
			}
		}
	}

	private async Task refreshNetworkStatus()
	{
		var status = await _apiClient.GetNetworkStatusAsync();
		// Returning early on an unchanged status means IsNetworkConnected is recalculated only
		// when the status changes.
		if (status == NetworkAccessStatus)
		{
			return;
		}

		_logger.Info("Network status changed from {0} to {1}", NetworkAccessStatus, status);

		NetworkAccessStatus = status;

		IsNetworkConnected = NetworkAccessStatus == ENetworkAccessStatus.Connected;
	}


	public void Dispose()
	{
		this._cancellationTokenSource.Cancel();
	}

	/// <summary>
	/// Sends the full adapter. If the call succeeds, both change flags are set. If the returned
	/// configuration is null, the local lists stay as they are; otherwise any entry with this Id in
	/// either list is replaced by the returned adapter. On failure the error is logged, nothing is
	/// thrown and the flags stay unchanged.
	/// </summary>
	public async Task UpdateNetworkAsync(Guid id, ENetworkDeviceType type, string name, string physicalAddress, bool useDhcpV4, bool useDhcpV6, List<IPNetworkAddress> addresses, List<IpRoute> routes, List<string> nameservers)
	{
		try
		{
			var updated = await _apiClient.UpdateNetworkDeviceAsync(new NetworkAdapter
			{
				Id = id,
				Name = name,
				Type = type,
				PhysicalAddress = physicalAddress,
				Configuration = new NetworkAdapterConfiguration()
				{
					UseDynamicalIpV4 = useDhcpV4,
					UseDynamicalIpV6 = useDhcpV6,
					Addresses = addresses,
					Routes = routes,
					Nameservers = nameservers
				}
			});
			
			HasUncommittedChanges = true;
			HasUnsavedChanges = true;

			if (updated.Configuration == null)
			{
				return;
			}

			var networkDeviceIndex = NetworkDevices.IndexOf(NetworkDevices.FirstOrDefault(n => n.Id.Equals(id)));
			if (networkDeviceIndex >= 0)
			{
				NetworkDevices[networkDeviceIndex] = updated;
			}

			var localNetworkIndex = LocalAreaNetworks.IndexOf(LocalAreaNetworks.FirstOrDefault(n => n.Id.Equals(id)));
			if (localNetworkIndex >= 0)
			{
				LocalAreaNetworks[localNetworkIndex] = updated;
			}
		}
		catch (Exception e)
		{
			_logger.Error(e, e.Message);
		}
	}

	/// <summary>
	/// Copies each part of source that differs into target and returns true if anything was copied.
	/// Lists are compared as sets of string keys, so order and duplicates do not count: target [X,
	/// Y] against source [Y, X, X] is equal and leaves target unchanged.
	/// </summary>
	private bool mergeConfiguration(NetworkAdapterConfiguration target, NetworkAdapterConfiguration source)
	{
		var isDifferent = false;

		if (target.UseDynamicalIpV4 != source.UseDynamicalIpV4)
		{
			target.UseDynamicalIpV4 = source.UseDynamicalIpV4;
			isDifferent = true;
		}

		if (target.UseDynamicalIpV6 != source.UseDynamicalIpV6)
		{
			target.UseDynamicalIpV6 = source.UseDynamicalIpV6;
			isDifferent = true;
		}

		// The address key joins Address and Mask with a colon; routes below use Gateway plus the
		// destination's address and mask.
		var oldIpAddresses = new HashSet<string>(target.Addresses.Select(a => $"{a.Address}:{a.Mask}"));
		var newIpAddresses = new HashSet<string>(source.Addresses.Select(a => $"{a.Address}:{a.Mask}"));

		if (!oldIpAddresses.SetEquals(newIpAddresses))
		{
			// The list is cleared and refilled in place, so anyone holding the same list object
			// sees the new contents.
			target.Addresses.Clear();
			target.Addresses.AddRange(source.Addresses);
			isDifferent = true;
		}

		var oldRoutes = new HashSet<string>(target.Routes.Select(r => $"{r.Gateway}:{r.Destination.Address}:{r.Destination.Mask}"));
		var newRoutes = new HashSet<string>(source.Routes.Select(r => $"{r.Gateway}:{r.Destination.Address}:{r.Destination.Mask}"));

		if (!oldRoutes.SetEquals(newRoutes))
		{
			target.Routes.Clear();
			target.Routes.AddRange(source.Routes);
			isDifferent = true;
		}

		// The same set comparison applies to nameservers, here on the raw strings.
		var oldNs = new HashSet<string>(target.Nameservers);
		var newNs = new HashSet<string>(source.Nameservers);
		if (!oldNs.SetEquals(newNs))
		{
			target.Nameservers.Clear();
			target.Nameservers.AddRange(source.Nameservers);
			isDifferent = true;
		}

		return isDifferent;
	}

	/// <summary>
	/// Only the uncommitted flag is cleared; HasUnsavedChanges stays set until SaveChangesAsync or
	/// RevertChangesAsync succeeds.
	/// </summary>
	public async Task CommitChangesAsync()
	{
		try
		{
			await _apiClient.CommitNetworkChangesAsync();

			HasUncommittedChanges = false;
		}
		catch (Exception e)
		{
			_logger.Error(e, e.Message);
		}
	}

	public async Task SaveChangesAsync()
	{
		try
		{
			await _apiClient.SaveNetworkChangesAsync();

			HasUnsavedChanges = false;
			HasUncommittedChanges = false;
		}
		catch (Exception e)
		{
			_logger.Error(e, e.Message);
		}
	}

	/// <summary>
	/// A successful rollback clears both flags, the same as a save.
	/// </summary>
	public async Task RevertChangesAsync()
	{
		try
		{
			await _apiClient.RollbackNetworkChangesAsync();

			HasUnsavedChanges = false;
			HasUncommittedChanges = false;
		}
		catch (Exception e)
		{
			_logger.Error(e, e.Message);
		}
	}

	/// <summary>
	/// Starts from a shared constant and changes only through the setter below; SetTestEndpoint
	/// does not touch it.
	/// </summary>
	private string _testEndpointIpAddress = DravoTec.Helpers.Constants.ConnectivityTestEndpoint;

	public string TestEndpointIpAddress
	{
		get
		{
			return _testEndpointIpAddress;
		}
		set
		{
			this.RaiseAndSetIfChanged(ref _testEndpointIpAddress, value);
		}
	}

	public async Task SetTestEndpoint(IPAddress address)
	{
		try
		{
			// A null address throws here; the exception is caught and logged like any API failure.
			await _apiClient.SetTestEndpointAddressAsync(address.ToString());
		}
		catch (Exception e)
		{
			_logger.Error(e, e.Message);
		}
	}
}
