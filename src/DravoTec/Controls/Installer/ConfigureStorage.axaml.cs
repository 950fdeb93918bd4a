/*
 * Handles the create button: collects the selected devices that are not yet initialized from the
 * button's bound storage model, then asks that model to build storage at its chosen RAID level.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using NLog;
using DravoTec.DataSource.Model;
using DravoTec.DataSource.Model.Installer;

namespace DravoTec.Controls.Installer;

public partial class ConfigureStorage : UserControl
{    
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    
    public ConfigureStorage()
    {
        InitializeComponent();
    }

    private async void Create_OnClick(object? sender, RoutedEventArgs e)
    {
        // Does nothing unless the clicked button is bound to a storage installer model.
        if (sender is not Button button || button.DataContext is not StorageInstallerModel model)
        {
           return;
        }

        // Selected devices that are already initialized are left out; if none match, the empty
        // list is still passed on.
        List<string> devicePaths = model.Devices
            .Where(s => s is { IsSelected: true, IsInitialized: false })
            .Select(s => s.Path)
            .ToList();
        var raidLevel = model.RaidLevel;
        _logger.Info($"Creating storage with raid level {raidLevel} and paths {string.Join(",", devicePaths)}");

        await model.CreateStorage(raidLevel, devicePaths);
    }
}
