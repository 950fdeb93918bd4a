/*
 * Code-behind for a network editor control that edits a NetworkEditorModel taken from DataContext.
 * Add handlers build an address, name server or route from the model's staging fields, append it
 * to the matching collection, then clear those fields. Remove handlers take the entry from the
 * clicked button's DataContext. Save and Cancel both hide the model; only Save also raises the
 * bubbling Submit event.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CyriNor.DataObjects.Network;
using DravoTec.DataSource.Model;

namespace DravoTec.Controls.ControlPanel.Networks;

public partial class NetworkEditor : UserControl
{
    public NetworkEditor()
    {
        InitializeComponent();
    }

    private void RemoveIpAddress(object sender, RoutedEventArgs e)
    {
        // Inside a list row, the button's DataContext is that row's item, which tells the handler
        // which address to remove. Clicks whose DataContext is anything else are ignored.
        if (sender is not Button { DataContext: IPNetworkAddress iPNetworkAddress })
        {
            return;
        }

        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.Addresses.Remove(iPNetworkAddress);
    }

    private void RemoveNameServer(object sender, RoutedEventArgs e)
    {
        // Name servers are plain strings, so the row's text value itself selects the entry to
        // remove.
        if (sender is not Button { DataContext: string nameserver })
        {
            return;
        }

        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.NameServers.Remove(nameserver);
    }

    private void RemoveRoute(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: IpRoute ipRoute })
        {
            return;
        }

        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.Routes.Remove(ipRoute);
    }

    /// <summary>
    /// With the Bubble strategy, the event travels from this control up through its ancestors, so a
    /// parent can handle Submit without holding a reference to the editor.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> SubmitEvent
        = RoutedEvent.Register<NetworkEditor, RoutedEventArgs>(nameof(SubmitEvent), RoutingStrategies.Bubble);

    public event EventHandler<RoutedEventArgs> Submit
    {
        add => AddHandler(SubmitEvent, value);
        remove => RemoveHandler(SubmitEvent, value);
    }

    private void Cancel_OnClick(object sender, RoutedEventArgs e)
    {
        // Unlike the remove handlers, this button's own DataContext must be the whole model, so it
        // cannot sit inside an item template.
        if (sender is not Button { DataContext: NetworkEditorModel networkEditorModel })
        {
            return;
        }

        networkEditorModel.IsVisible = false;
    }

    private void Save_OnClick(object sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: NetworkEditorModel networkEditorModel })
        {
            return;
        }

        networkEditorModel.IsVisible = false;
        RaiseEvent(new RoutedEventArgs(SubmitEvent));
    }

    private void AddIpAddress(object sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.Addresses.Add(new IPNetworkAddress
        {
            Address = model.AddIpAddress,
            Mask = model.AddIpMask
        });
        // Clearing the staging fields empties the inputs for the next entry; a mask of 0 counts as
        // cleared.
        model.AddIpAddress = null;
        model.AddIpMask = 0;
    }

    private void AddNameServer(object sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.NameServers.Add(model.AddNameServerName);
        // The name server field is reset to an empty string, whereas the address fields are reset
        // to null.
        model.AddNameServerName = string.Empty;
    }
    
    private void AddRoute(object sender, RoutedEventArgs e)
    {
        if (DataContext is not NetworkEditorModel model)
        {
            return;
        }

        model.Routes.Add(new IpRoute
        {
            Destination = new IPNetworkAddress
            {
                Address = model.AddRouteNetworkAddress,
                Mask = model.AddRouteNetworkMask
            },
            Gateway = model.AddRouteGateway
        });
        model.AddRouteNetworkAddress = null;
        model.AddRouteGateway = null;
        model.AddRouteNetworkMask = 0;
    }
}
