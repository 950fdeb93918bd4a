/*
 * Code-behind that opens and submits the creation forms for volumes and volume groups. Opening a
 * volume form resets the group's FormModel and limits the RAID choices by how many physical disks
 * the group has. Submitting either form hides it and passes its values to StorageContext. Each
 * handler returns without acting if the sender or data context types do not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DynamicData;
using DravoTec.Controls.ControlPanel.Storages;
using DravoTec.DataSource;
using DravoTec.DataSource.Model;

namespace DravoTec.Controls.ControlPanel;

public partial class StorageControl : UserControl
{
    public StorageControl()
    {
        InitializeComponent();
    }
    
    private void openFormCreateVolume(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button || DataContext is not StorageContext context) return;
        // find a target volume group
        if (button.DataContext is not VolumeGroupModel group) return;
        // The form stores the group id because the submit handler only sees the form model, and
        // this id tells it which group to use.
        group.FormModel.VolumeGroupId = group.Id;
        group.FormModel.IsVisible = true;
        group.FormModel.Name = string.Empty;
        group.FormModel.Capacity = 100;
        var nbDisks = group.PhysicalDisks.Count();
        // Sets the highest RAID level offered. Two disks give 1, three give 5, four or more give
        // 10, and zero or one disk give 0.
        var maxLevel = nbDisks switch
        {
            > 3 => 10,
            3 => 5,
            2 => 1,
            _ => 0
        };
        // Keeps only the entries whose key is at or below maxLevel. With three disks this leaves
        // No RAID, RAID 1 and RAID 5, and RAID 6 appears only with four or more disks.
        group.FormModel.RaidOptions = new Dictionary<int, string>
        {
            { 0, "No RAID" },
            { 1, "RAID 1" },
            { 5, "RAID 5" },
            { 6, "RAID 6" },
            { 10, "RAID 10" }
        }.Where(k => k.Key <= maxLevel).ToDictionary(k => k.Key, k => k.Value);
    }

    private void openFormCreateVolumeGroup(object? sender, RoutedEventArgs e)
    {
        // Unlike the volume form, this handler takes the StorageContext from the button's
        // DataContext, not the control's.
        if (sender is not Button button || button.DataContext is not StorageContext context) return;
        context.FormModel.IsVisible = true;
        context.FormModel.Name = string.Empty;
    }
    
    private async void OnCreateVolumeFormSubmit(object? sender, RoutedEventArgs e)
    {
        if (sender is not VolumeCreationForm form || form.DataContext is not VolumeFormModel model) return;
        if (DataContext is not StorageContext context) return;
        // The form is hidden before the creation call is awaited.
        model.IsVisible = false;
        await context.CreateVolume(
            model.VolumeGroupId,
            model.Name,
            model.RaidLevel,
            Convert.ToInt32(model.Capacity)
        );
    }

    private async void OnCreateVolumeGroupFormSubmit(object? sender, RoutedEventArgs e)
    {
        if (sender is not VolumeGroupCreationForm form || form.DataContext is not VolumeGroupFormModel model) return;
        if (DataContext is not StorageContext context) return;
        model.IsVisible = false;
        // Only the storage devices marked IsSelected are passed, copied into a new list.
        await context.CreateVolumeGroupAsync(model.Name, model.StorageDevices.Where(sd => sd.IsSelected).ToList());
    }
}
