/*
 * Handles a button click by parsing the bound network context's test endpoint text and handing it
 * back to the context only when it is an IPv4 address.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DravoTec.DataSource;

namespace DravoTec.Controls.Installer;

public partial class ConfigureNetwork : UserControl
{
    public ConfigureNetwork()
    {
        InitializeComponent();
    }

    private async void SetTestEndpointIpAddress(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: NetworkContext networkContext } ||
            !IPAddress.TryParse(networkContext.TestEndpointIpAddress, out IPAddress? ipAddress) ||
            ipAddress.AddressFamily != AddressFamily.InterNetwork)
        {
            return;
        }

        await networkContext.SetTestEndpoint(ipAddress);
    }
}
