/*
 * Keeps UI-bound lists of physical disks, volume groups and volumes in step with the storage API
 * by polling it from a background loop. While the session is logged in, each pass runs on the UI
 * thread. Physical disks are fetched once per pass and feed both the device list and the form's
 * list of uninitialized disks. Each volume group and then its volumes are fetched next. Entries
 * are matched by path or Id, refreshed in place, added through posted UI work, and dropped when
 * the latest response no longer has them. It also owns the tape library context and sends create
 * requests for volume groups and volumes.
 */
using System.Collections.ObjectModel;
using NLog;
using ReactiveUI;
using CyriNor;
using DravoTec.DataSource.Model;

namespace DravoTec.DataSource;

public class StorageContext : ReactiveObject, IDisposable
{
  private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
  private readonly EldalinUnifiedProtectionClient _apiClient;
  private readonly CancellationTokenSource _cancellationTokenSource;
  private readonly CancellationToken _cancellationToken;
  private readonly Task _monitorTask;
  /// <summary>
  /// Mirrors whether the form currently lists any uninitialized disk; it is recomputed at the end
  /// of every disk pass.
  /// </summary>
  private bool _hasNotInitializedDisks;
  
  public ObservableCollection<CyriNor.DataObjects.Storage.StorageDevice> Devices { get; } = [];
  public ObservableCollection<VolumeGroupModel> VolumeGroups { get; } = [];
  public ObservableCollection<CyriNor.DataObjects.Storage.Volume> Volumes { get; } = [];
  public VolumeGroupFormModel FormModel { get; } = new();

  public StorageContext(EldalinUnifiedProtectionClient apiClient, AppContext appContext, CancellationToken cancellationToken)
  {
    ArgumentNullException.ThrowIfNull(apiClient);
    ArgumentNullException.ThrowIfNull(appContext);
    
    _apiClient = apiClient;
    // A linked source lets Dispose stop this loop without cancelling the caller's token, while
    // cancelling the caller's token still stops it too.
    _cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    _cancellationToken = _cancellationTokenSource.Token;
    Parent = appContext;
    // Parent is assigned just before this because every pass reads the session through it.
    _monitorTask = Task.Run(monitor, cancellationToken);
    // The tape context runs its own polling loop and reaches the session through this instance.
    TapeLibrary = new TapeLibraryContext(apiClient, this, cancellationToken);
  }

  public TapeLibraryContext TapeLibrary { get; }
  public AppContext Parent { get; }
  
  public void Dispose()
  {
    // Cancelling is not awaited: the loop exits at its next check or during its delay, and the
    // tape context cancels its own loop.
    _cancellationTokenSource.Cancel();
    TapeLibrary.Dispose();
  }
  
  public bool HasNotInitializedDisks
  {
    get => _hasNotInitializedDisks;
    set => this.RaiseAndSetIfChanged(ref _hasNotInitializedDisks, value);
  }

  private async Task monitor()
  {
    while (!_cancellationToken.IsCancellationRequested)
    {
      // Login state is read afresh on each pass; any missing link in the chain counts as logged
      // out.
      var isLoggedIn = Parent?.Session?.IsLoggedIn ?? false;
      try
      {
        // The whole update runs on the UI thread, so collection edits made directly inside it
        // don't race with bindings.
        if (isLoggedIn)
          await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(updateStorageDevices);
      }
      catch (OperationCanceledException)
      {
        break;
      }
      catch (Exception e)
      {
        // Any other failure is logged and the loop keeps going; the next pass retries after the
        // usual delay.
        _logger.Error(e, e.Message);
      }
      // Logged in, the loop polls every 60 seconds; otherwise it rechecks after one second without
      // calling the API. Cancellation during this delay throws out of the loop and ends the task.
      await Task.Delay(isLoggedIn ? 60_000 : 1_000, _cancellationToken);
    }
  }
  
  private async Task updateStorageDevices()
  {
    // One fetch feeds both the device list and the uninitialized-disk form, so both reflect the
    // same response.
    var physicalDisks = await _apiClient.ListPhysicalDisksAsync();
    var disks = physicalDisks.ToList();
    await updatePhysicalDisks(disks);
    await updateUninitializedDisks(disks);
    await updateVolumeGroupsAndDisks();
  }
  
  private Task updatePhysicalDisks(List<CyriNor.DataObjects.Storage.StorageDevice> disks)
  {
    foreach (var disk in disks)
    {
      // Devices are matched by Path; a match is refreshed in place instead of replaced, so bound
      // UI items stay the same objects.
      var existingEntry = Devices.FirstOrDefault(d => d.Path.Equals(disk.Path));
      if (existingEntry != null)
      {
        updateDeviceInformation(existingEntry, disk);
        continue;
      }
      
      // Posted rather than run now, so the add lands only after the current pass finishes.
      Avalonia.Threading.Dispatcher.UIThread.Post(() => Devices.Add(disk));
      _logger.Info("Physical disk added: {0}", disk.Path);
    }
    
    removeNonExistentDevices(disks);
    return Task.CompletedTask;
  }
  
  private void updateDeviceInformation(CyriNor.DataObjects.Storage.StorageDevice entry, CyriNor.DataObjects.Storage.StorageDevice disk)
  {
    entry.Capacity = disk.Capacity;
    entry.IsHotRemovable = disk.IsHotRemovable;
    entry.IsInitialized = disk.IsInitialized;
    entry.SmartOk = disk.SmartOk;
  }

  private void removeNonExistentDevices(List<CyriNor.DataObjects.Storage.StorageDevice> disks)
  {
    // Paths are copied first so the posted removals can't change the sequence being enumerated.
    // Example: Devices holds A and B, the response has B and C; B is refreshed, while the add of C
    // and the removal of A are both posted.
    foreach (var deviceId in Devices.Select(d => d.Path).ToList())
    {
      if (disks.Any(d => d.Path.Equals(deviceId)))
        continue;
      
      Avalonia.Threading.Dispatcher.UIThread.Post(() => Devices.Remove(Devices.First(d => d.Path.Equals(deviceId))));
    }
  }
  
  private Task updateUninitializedDisks(List<CyriNor.DataObjects.Storage.StorageDevice> disks)
  {
    // Only disks reporting IsInitialized as false are candidates for the volume-group form.
    var notInitializedDisks = disks.Where(d => !d.IsInitialized).ToList();
    foreach (var disk in notInitializedDisks)
    {
      // Matched by Path; a known disk keeps its existing form entry and only has its flags
      // refreshed.
      var existingEntry = FormModel.StorageDevices.FirstOrDefault(d => d.Path.Equals(disk.Path));
      if (existingEntry != null)
      {
        existingEntry.IsInitialized = disk.IsInitialized;
        existingEntry.SmartOk = disk.SmartOk;
        existingEntry.IsHotRemovable = disk.IsHotRemovable;
      }
      else
        FormModel.StorageDevices.Add(new(disk));
    }

    // Removal must come before the count below, so a disk that became initialized or disappeared
    // no longer counts.
    removeInitializedDisks(notInitializedDisks);
    HasNotInitializedDisks = FormModel.StorageDevices.Count > 0;
    FormModel.IsAvailable = HasNotInitializedDisks;
    return Task.CompletedTask;
  }

  private void removeInitializedDisks(List<CyriNor.DataObjects.Storage.StorageDevice> notInitializedDisks)
  {
    // Unlike the device list, these removals happen at once on the UI thread.
    foreach (var path in FormModel.StorageDevices.Select(d => d.Path).ToList())
    {
      if (notInitializedDisks.Any(d => d.Path.Equals(path)))
        continue;
      
      FormModel.StorageDevices.Remove(FormModel.StorageDevices.First(d => d.Path.Equals(path)));
    }
  }

  private async Task updateVolumeGroupsAndDisks()
  {
    // Gathers every volume path seen across all groups, so the flat Volumes list is pruned against
    // their union, not per group.
    var volumePaths = new List<string>();
    var volumeGroupsResponse = await _apiClient.ListVirtualDiskGroupsAsync();
    var volumeGroups = volumeGroupsResponse.ToList();
    
    foreach (var volumeGroup in volumeGroups)
    {
      // Groups are handled one after another, with one volume request each.
      var model = await updateVolumeGroup(volumeGroup);
      await updateVolumes(volumeGroup.Id, model, volumePaths);
    }
    
    // Pruning runs only after every group was fetched; a failed request throws out of the pass
    // before any removal.
    removeNonExistentVolumeGroups(volumeGroups);
    removeNonExistentVolumes(volumePaths);
  }
  
  private Task<VolumeGroupModel> updateVolumeGroup(CyriNor.DataObjects.Storage.VolumeGroup volumeGroup)
  {
    // Groups are matched by Id; a known group is refreshed through its model's Update.
    var model = VolumeGroups.FirstOrDefault(vg => vg.Id.Equals(volumeGroup.Id));
    if (model is not null)
      model.Update(volumeGroup);
    else
    {
      _logger.Info("Virtual disk group updated: {0}", System.Text.Json.JsonSerializer.Serialize(volumeGroup));
      model = new(volumeGroup);
      // The new model is returned at once even though its add is posted, so updateVolumes can
      // already fill it.
      Avalonia.Threading.Dispatcher.UIThread.Post(() => VolumeGroups.Add(model!));
      _logger.Info("Virtual disk group added: {0}", volumeGroup.Id);
    }
    
    return Task.FromResult(model);
  }
  
  private async Task updateVolumes(Guid volumeGroupId, VolumeGroupModel model, List<string> paths)
  {
    var volumesResponse = await _apiClient.ListVirtualDisksAsync(volumeGroupId);
    var volumes = volumesResponse.ToList();
    
    foreach (var volume in volumes)
    {
      // Volumes holds each path once across all groups, while the group model keeps its own list,
      // also matched by Path.
      if (!Volumes.Any(v => v.Path.Equals(volume.Path)))
      {
        Avalonia.Threading.Dispatcher.UIThread.Post(() => Volumes.Add(volume));
        _logger.Info("Virtual disk added: {0}", volume.Path);
      }
      
      var entry = model.Volumes.FirstOrDefault(v => v.Path.Equals(volume.Path));
      if (entry is null)
      {
        Avalonia.Threading.Dispatcher.UIThread.Post(() => model!.Volumes.Add(volume));
        _logger.Info("Virtual disk added: {0} (VG model)", volume.Path);
      }
      else
        updateVolumeInformation(entry, volume);
    }
    // Group volumes missing from this response are removed at once; ToList snapshots the matches
    // before the list is modified.
    model.Volumes.Where(v => !volumes.Any(n => n.Path.Equals(v.Path))).ToList().ForEach(v => model.Volumes.Remove(v));
    
    // Only this group's paths are recorded here; removeNonExistentVolumes relies on the list
    // covering every group.
    paths.AddRange(volumes.Select(v => v.Path));
  }
  
  /// <summary>
  /// Copies the fields that can change onto the bound entry; Path is the match key and is left as
  /// it is.
  /// </summary>
  private void updateVolumeInformation(CyriNor.DataObjects.Storage.Volume disk, CyriNor.DataObjects.Storage.Volume volume)
  {
    disk.Capacity = volume.Capacity;
    disk.Name = volume.Name;
    disk.UsedSpace = volume.UsedSpace;
    disk.MountPoints = volume.MountPoints;
  }

  /// <summary>
  /// Sends the Path of each selected device. A failed request throws to the caller; a successful
  /// one adds the returned group as a new model on the UI thread.
  /// </summary>
  public async Task CreateVolumeGroupAsync(string vgName, List<StorageDeviceModel> pvs)
  {
    var createRequest = new CyriNor.DataObjects.Storage.CreateVolumeGroup
    {
      Name = vgName,
      Devices = pvs.Select(d => d.Path).ToList()
    };
    var volumeGroup = await _apiClient.CreateVirtualDiskGroupAsync(createRequest);
    Avalonia.Threading.Dispatcher.UIThread.Post(() => VolumeGroups.Add(new(volumeGroup)));
  }

  /// <summary>
  /// Any exception is logged and not rethrown. Nothing is added to the collections here; the new
  /// volume appears only once a later poll lists it.
  /// </summary>
  public async Task CreateVolume(Guid volumeGroupId, string volumeName, int raidLevel, int percentageAllocation)
  {
    try
    {
      _logger.Info($"Creating new volume in VG {volumeGroupId} with name {volumeName} in RAID{raidLevel} {percentageAllocation}% of capacity");
      var request = new CyriNor.DataObjects.Storage.CreateVolumeRequest
      {
        Name = volumeName,
        RaidLevel = raidLevel,
        PercentageAllocation = percentageAllocation
      };
      
      var taskId = await _apiClient.CreateVirtualDiskAsync(volumeGroupId, request);
      _logger.Info($"Task ID = {taskId} created");
    }
    catch (Exception e)
    {
      _logger.Error(e);
    }
  }
  
  private void removeNonExistentVolumeGroups(List<CyriNor.DataObjects.Storage.VolumeGroup> volumeGroups)
  {
    var volumeGroupIds = volumeGroups.Select(vg => vg.Id).ToList();
    // Removals here run directly on the UI thread, which runs the whole poll, while the adds above
    // are posted to it.
    VolumeGroups.Where(vg => !volumeGroupIds.Contains(vg.Id)).ToList().ForEach(vg => VolumeGroups.Remove(vg));
  }
  
  private void removeNonExistentVolumes(List<string> paths)
  {
    // Keeps only volumes whose path some group reported in this pass; a group that returned no
    // volumes contributes no paths, so its former volumes drop out.
    Volumes.Where(v => !paths.Contains(v.Path)).ToList().ForEach(v => Volumes.Remove(v));
  }
}
