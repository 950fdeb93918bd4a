using System.Diagnostics.CodeAnalysis;
using System.Collections.ObjectModel;
using DynamicData;
using ReactiveUI;
using CyriNor.DataObjects.Storage;

namespace DravoTec.DataSource.Model;

/// <summary>
/// Represents a model for a volume group, including its properties, associated volumes, and methods to update its state.
/// </summary>
public class VolumeGroupModel : ReactiveObject
{
    #region private fields

    private long                      _capacity = default;
    private string                    _name = string.Empty;
    private Guid                      _id = default;
    /// <summary>
    /// PhysicalDisks has a setter; replacing the collection drops items added by the constructor
    /// and Update.
    /// </summary>
    private ObservableCollection<string> _physicalDisks = new();

    #endregion
    #region object properties

    public ObservableCollection<Volume> Volumes { get; } = new ObservableCollection<Volume>();

    public VolumeFormModel FormModel { get; } = new VolumeFormModel();

    /// <summary>
    /// Constructor initializing the model with the provided VolumeGroup object.
    /// </summary>
    /// <param name="volumeGroup">The VolumeGroup object to initialize the model with.</param>
    public VolumeGroupModel(VolumeGroup volumeGroup)
    {
        ArgumentNullException.ThrowIfNull(volumeGroup);
        Id = volumeGroup.Id;
        Name = volumeGroup.Name;
        Capacity = volumeGroup.Capacity;
        // Disk names are appended as given; duplicates are kept.
        PhysicalDisks.AddRange(volumeGroup.PhysicalDisks);
    }

    /// <summary>
    /// Gets or sets the capacity of the volume group in bytes.
    /// </summary>
    public long Capacity
    {
        get => _capacity;
        set => this.RaiseAndSetIfChanged(ref _capacity, value);
    }

    /// <summary>
    /// Gets or sets the name of the volume group.
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    /// <summary>
    /// Gets or sets the unique identifier of the volume group.
    /// </summary>
    public Guid Id
    {
        get => _id;
        set => this.RaiseAndSetIfChanged(ref _id, value);
    }

    /// <summary>
    /// Gets or sets the collection of physical disks associated with the volume group.
    /// </summary>
    public ObservableCollection<string> PhysicalDisks
    {
        get => _physicalDisks;
        set => this.RaiseAndSetIfChanged(ref _physicalDisks, value);
    }
    #endregion
    #region Methods

    /// <summary>
    /// Updates the current instance with the provided volume group data, including its ID, name, capacity, and physical disks.
    /// </summary>
    /// <param name="volumeGroup">
    /// The volume group object containing the updated information.
    /// Must not be null and must contain valid data for ID, name, capacity, and physical disks.
    /// </param>
    public void Update(VolumeGroup volumeGroup)
    {
        ArgumentNullException.ThrowIfNull(volumeGroup);
        Id = volumeGroup.Id;
        Name = volumeGroup.Name;
        Capacity = volumeGroup.Capacity;
        // Clear then refill raises a reset followed by additions, so bound views briefly see an
        // empty list.
        PhysicalDisks.Clear();
        // A null PhysicalDisks on the source would fail here after Id, Name and Capacity have
        // already changed.
        PhysicalDisks.AddRange(volumeGroup.PhysicalDisks);
    }

    #endregion
}
