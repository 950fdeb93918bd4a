/*
 * Wraps a storage device record in bindable properties. The constructor copies capacity, path,
 * initialization, SMART and hot-removal flags from the device once, and each setter raises a
 * change notification only when the value actually differs. IsSelected is not taken from the
 * device and starts false, so selection lives only in this model.
 */
using ReactiveUI;
using CyriNor.DataObjects.Storage;

namespace DravoTec.DataSource.Model;

public class StorageDeviceModel : ReactiveObject
{
    private long _capacity;
    private string _path = string.Empty;
    private bool _isInitialized;
    private bool _smartOk;
    private bool _isHotRemovable;
    private bool _isSelected;

    public long Capacity
    {
        get => _capacity;
        set => this.RaiseAndSetIfChanged(ref _capacity, value);
    }

    public string Path
    {
        get => _path;
        set => this.RaiseAndSetIfChanged(ref _path, value);
    }

    public bool IsInitialized
    {
        get => _isInitialized;
        set => this.RaiseAndSetIfChanged(ref _isInitialized, value);
    }

    public bool SmartOk
    {
        get => _smartOk;
        set => this.RaiseAndSetIfChanged(ref _smartOk, value);
    }

    public bool IsHotRemovable
    {
        get => _isHotRemovable;
        set => this.RaiseAndSetIfChanged(ref _isHotRemovable, value);
    }

    public bool IsSelected
    {
        get => _isSelected;
        set => this.RaiseAndSetIfChanged(ref _isSelected, value);
    }

    /// <summary>
    /// The device is read only here, so later changes to it are not reflected; a null device throws
    /// on the first property access.
    /// </summary>
    public StorageDeviceModel(StorageDevice device)
    {
        Capacity = device.Capacity;
        Path = device.Path;
        IsInitialized = device.IsInitialized;
        SmartOk = device.SmartOk;
        IsHotRemovable = device.IsHotRemovable;
    }
}
