/*
 * Loads the control's markup and, on a click from a button bound to a StorageContext, sets
 * IsStorageSettingsVisible on that context's Parent.General.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;

using DravoTec.DataSource;

namespace DravoTec.Controls.ControlPanel.Dashboards;

public partial class Storages : UserControl
{
    public Storages()
    {
        this.InitializeComponent();
    }

    private void GoToSettings_OnClick(object? sender, RoutedEventArgs e)
    {
        // Clicks from non-button senders, or from buttons whose DataContext isn't a
        // StorageContext, are ignored.
        if (sender is not Button button) return;
        if (button.DataContext is not StorageContext context) return;
        context.Parent.General.IsStorageSettingsVisible = true;
    }
}
