/*
 * Validates a volume form bound through DataContext and raises a bubbling Submit routed event only
 * when every check passes. Cancel hides the form by clearing the model's IsVisible flag. Both
 * handlers return early unless the sender is a Button and the context is a VolumeFormModel.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Text.RegularExpressions;
using DravoTec.DataSource.Model;

namespace DravoTec.Controls.ControlPanel.Storages;

public partial class VolumeCreationForm : UserControl
{
    public static readonly RoutedEvent<RoutedEventArgs> SubmitEvent =
        RoutedEvent.Register<VolumeCreationForm, RoutedEventArgs>(nameof(SubmitEvent), RoutingStrategies.Bubble);
    public event EventHandler<RoutedEventArgs> Submit
    {
        add => AddHandler(SubmitEvent, value);
        remove => RemoveHandler(SubmitEvent, value);
    }

    public VolumeCreationForm()
    {
        InitializeComponent();
    }

    private async void CreateVolume_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button || DataContext is not VolumeFormModel vm)
        {
            return;
        }

        // The name must be a lowercase letter followed by at least four lowercase letters, digits
        // or hyphens, so "vol-1" passes and "vol1" fails.
        if(string.IsNullOrEmpty(vm.Name) || !validateVolumeName().IsMatch(vm.Name))
        {
            return;
        }

        // Capacity is accepted from 10 to 100 inclusive; any other value returns without raising
        // Submit.
        if(vm.Capacity > 100 || vm.Capacity < 10)
        {
            return;
        }

        if(!vm.RaidOptions.ContainsKey(vm.RaidLevel))
        {
            return;
        }
        // The event carries no form values itself.
        RaiseEvent(new RoutedEventArgs(SubmitEvent));
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        if (sender is not Button || DataContext is not VolumeFormModel vm)
        {
            return;
        }

        vm.IsVisible = false;
    }

    [GeneratedRegex("^[a-z][a-z0-9\\-]{4,}$")]
    private static partial Regex validateVolumeName();
}
