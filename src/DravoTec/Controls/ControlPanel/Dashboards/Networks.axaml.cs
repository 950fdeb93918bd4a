/*
 * Dashboard control whose button handler opens network settings by marking them visible on the
 * clicked item's parent context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DravoTec.DataSource;
using DravoTec.Helpers;

namespace DravoTec.Controls.ControlPanel.Dashboards;

public partial class Networks : UserControl
{
    
    public Networks()
    {
        InitializeComponent();
    }
    private void GoToSettings_OnClick(object? sender, RoutedEventArgs e)
    {
        // Clicks from senders that are not buttons are ignored.
        if(sender is not Button button)
            return;
        
        if(button.DataContext is not NetworkContext ctx)
            return; // Zabezpieczenie przed null
        
        // This handler only sets the flag to true and never resets it.
        ctx.Parent.General.IsNetworkSettingsVisible = true;
    }
}
