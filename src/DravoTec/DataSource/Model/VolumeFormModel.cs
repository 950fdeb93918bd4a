using System.Collections.Generic;
using ReactiveUI;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents the data model used in the storage volume creation form, managing the state and properties
/// related to name, redundancy level, visibility of the form, and other associated volume attributes.
/// </summary>
public class VolumeFormModel : ReactiveObject
{
    private string _name = string.Empty;
    private int _raidLevel = 0;
    /// <summary>
    /// Maps a RAID level number to its display text; the form starts with no options.
    /// </summary>
    private Dictionary<int, string> _raidOptions = new();
    private bool _isVisible = false;
    /// <summary>
    /// Initial capacity value for a new volume form.
    /// </summary>
    private float _capacity = 100f;
    private Guid _volumeGroupId;

    public bool IsVisible
    {
        get => _isVisible;
        set => this.RaiseAndSetIfChanged(ref _isVisible, value);
    }

    public Guid VolumeGroupId
    {
        get => _volumeGroupId;
        set => this.RaiseAndSetIfChanged(ref _volumeGroupId, value);
    }

    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    public int RaidLevel
    {
        get => _raidLevel;
        set => this.RaiseAndSetIfChanged(ref _raidLevel, value);
    }

    public Dictionary<int, string> RaidOptions
    {
        get => _raidOptions;
        set => this.RaiseAndSetIfChanged(ref _raidOptions, value);
    }

    public float Capacity
    {
        get => _capacity;
        set => this.RaiseAndSetIfChanged(ref _capacity, value);
    }
}
