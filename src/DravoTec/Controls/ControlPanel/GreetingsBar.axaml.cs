/*
 * Code-behind for a bar whose buttons act on the SessionContext bound as each button's
 * DataContext. The buttons open the dashboard, show or hide the power-off menu, and shut down or
 * reboot through the session's parent. Each handler returns without effect unless the sender is a
 * Button carrying a SessionContext.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using DravoTec.DataSource;

namespace DravoTec.Controls.ControlPanel;

public partial class GreetingsBar : UserControl
{
    public GreetingsBar()
    {
        // Loads the control's markup, so its children exist before any handler fires.
        InitializeComponent();
    }

    private void GoToDashboard_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SessionContext session }) return;

        session.Parent.General.IsDashboardVisible = true;
    }

    /// <summary>
    /// Being async void, any exception from the awaited call escapes to the UI dispatcher rather
    /// than to a caller.
    /// </summary>
    private async void PowerOff_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SessionContext session }) return;

        await session.Parent.ShutdownAsync();
    }

    private async void Reboot_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SessionContext session }) return;

        await session.Parent.RebootAsync();
    }

    private void ShowPowerOffMenu_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SessionContext session }) return;

        session.IsPowerOffMenuVisible = true;
    }

    private void HidePowerOffMenu_OnClick(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { DataContext: SessionContext session }) return;

        session.IsPowerOffMenuVisible = false;
    }
}
