/*
 * Lets the user pick a working mode. Each of the two click handlers reads the AppContext from the
 * clicked button's DataContext and asks its Setup to switch to Classic or DMZ mode.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using NLog;
using CyriNor.DataObjects.System;
using DravoTec.DataSource;
using AppContext = DravoTec.DataSource.AppContext;

namespace DravoTec.Controls.Installer;

public partial class WorkingModeSelector : UserControl
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    public WorkingModeSelector()
    {
        InitializeComponent();
    }


    private async void ClassicButton_OnClick(object? sender, RoutedEventArgs e)
    {
        // Clicks from anything other than a Button bound to an AppContext are ignored without any
        // message.
        if(sender is not Button button || button.DataContext is not AppContext context)
            return;

        await context.Setup.SetWorkingMode(EWorkingMode.Classic); 
    }

    private async void IsolatedButton_OnClick(object? sender, RoutedEventArgs e)
    {
        if(sender is not Button button || button.DataContext is not AppContext context)
            return;
        
        await context.Setup.SetWorkingMode(EWorkingMode.DMZ); 
    }
}
