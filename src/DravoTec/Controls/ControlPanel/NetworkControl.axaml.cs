/*
 * Code-behind that routes UI events to the NetworkContext held in the control's DataContext.
 * Opening an adapter loads the shared NetworkEditor and shows it. Saving reads the editor's model
 * back and passes it to UpdateNetworkAsync. The commit, save and revert buttons each await the
 * matching context call. Every handler returns without acting when the event source or data
 * context has an unexpected type.
 */
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using NLog;
using CyriNor.DataObjects.Network;
using DravoTec.Controls.ControlPanel.Networks;
using DravoTec.DataSource;
using DravoTec.DataSource.Model;
using DravoTec.Helpers;
using Button = Avalonia.Controls.Button;
using ListBox = Avalonia.Controls.ListBox;

namespace DravoTec.Controls.ControlPanel;

public partial class NetworkControl : UserControl
{
    public NetworkControl()
    {
        InitializeComponent();
    }

    private void openEditor(object? sender, RoutedEventArgs e)
    {
        // Uses e.Source rather than sender, so it reacts to an event raised by a
        // LocalAreaNetworkBox whose DataContext is the adapter.
        if (e.Source is not LocalAreaNetworkBox box || box.DataContext is not NetworkAdapter model) return;
        if (DataContext is not NetworkContext ctx) return;
        // Apply runs before IsVisible is set, so the editor already holds the chosen adapter's
        // values when it appears.
        ctx.NetworkEditor.Apply(model);
        ctx.NetworkEditor.IsVisible = true;
    }

    private async void saveNetworkConfiguration(object? sender, RoutedEventArgs e)
    {
        // Here too the editor is found through e.Source, and its DataContext must be a
        // NetworkEditorModel.
        if (e.Source is not NetworkEditor box || box.DataContext is not NetworkEditorModel model) return;
        if (DataContext is not NetworkContext ctx) return;
        // The address, route and name server collections are passed as new lists made by ToList at
        // call time.
        await ctx.UpdateNetworkAsync(
            model.Id,
            model.Type,
            model.Name,
            model.PhysicalAddress,
            model.UseDhcpV4,
            model.UseDhcpV6,
            model.Addresses.ToList(),
            model.Routes.ToList(),
            model.NameServers.ToList()
        );
    }

    private async void Commit_OnClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkContext ctx) return;
        await ctx.CommitChangesAsync();
    }

    private async void Save_OnClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkContext ctx) return;
        await ctx.SaveChangesAsync();
    }

    private async void Revert_OnClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkContext ctx) return;
        await ctx.RevertChangesAsync();
    }
}
