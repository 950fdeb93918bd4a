/*
 * Checks a volume group form's model, taken from the clicked button's DataContext, and raises a
 * bubbling Submit routed event when it is valid. Invalid input returns without raising anything or
 * giving feedback. Cancel clears the name, deselects devices and hides the form.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DravoTec.DataSource.Model;

namespace DravoTec.Controls.ControlPanel.Storages;

public partial class VolumeGroupCreationForm : UserControl
{
    public VolumeGroupCreationForm()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Needs a lowercase first letter followed by at least four lowercase letters, digits or
    /// hyphens, so at least five characters: "vg-01" matches, "vg1" does not.
    /// </summary>
    [GeneratedRegex(@"^[a-z][a-z0-9\-]{4,}$")]
    private static partial Regex validateVolumeGroupName();

    public static readonly RoutedEvent<RoutedEventArgs> SubmitEvent =
        RoutedEvent.Register<VolumeGroupCreationForm, RoutedEventArgs>(
            nameof(SubmitEvent),
            RoutingStrategies.Bubble
        );

    public event EventHandler<RoutedEventArgs>? Submit
    {
        add => AddHandler(SubmitEvent, value);
        remove => RemoveHandler(SubmitEvent, value);
    }

    void CreateVolumeGroup_OnClick(object? sender, RoutedEventArgs e)
    {
        if (
            sender is not Button { DataContext: VolumeGroupFormModel dataContext }
        ) return;

        if (string.IsNullOrEmpty(dataContext.Name) ||
            !validateVolumeGroupName().IsMatch(dataContext.Name)
           ) return;

        // Submitting also needs at least one selected storage device.
        if (dataContext.StorageDevices.Where(sd => sd.IsSelected).ToList().Count < 1) return;


        RaiseEvent(
            new RoutedEventArgs(SubmitEvent)
        );
    }

    void Cancel_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: VolumeGroupFormModel dataContext }) return;

        dataContext.Name = string.Empty;
        // ToList is needed here because ForEach is a List method.
        dataContext.StorageDevices.Where(sd => sd.IsSelected).ToList().ForEach(sd => sd.IsSelected = false);
        dataContext.IsVisible = false;
    }
}
