using System.Collections.ObjectModel;
using ReactiveUI;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents the form data model for creating a new volume group.
/// Provides properties for managing form visibility, group name, and collections related to volume group creation.
/// </summary>
public class VolumeGroupFormModel : ReactiveObject
{
    #region private fields

    private string          _name = string.Empty;
    private bool            _isVisible = false;
    private bool            _isButtonVisible = false;
    private bool            _isAvailable = false;

    #endregion
    #region object properties

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            // The create button shows only while the form is hidden and creation is available. It
            // is computed from the incoming value because the backing field is not yet updated.
            IsButtonVisible = value is false && IsAvailable;
            this.RaiseAndSetIfChanged(ref _isVisible, value);
        }
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public bool IsButtonVisible
    {
        get => _isButtonVisible;
        set => this.RaiseAndSetIfChanged(ref _isButtonVisible, value);
    }

    public bool IsAvailable
    {
        get => _isAvailable;
        set
        {
            // Mirrors the rule in IsVisible, using the new value before it is stored.
            IsButtonVisible = value && IsVisible is false;
            this.RaiseAndSetIfChanged(ref _isAvailable, value);
        }
    }

    #endregion
    #region other windows / dialogs

    public ObservableCollection<StorageDeviceModel> StorageDevices { get; } = [];

    #endregion
}
