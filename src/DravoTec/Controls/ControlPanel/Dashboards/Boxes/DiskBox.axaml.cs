using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace DravoTec.Controls.ControlPanel.Dashboards.Boxes;

public partial class DiskBox : UserControl
{
    /// <summary>
    /// Binds without compiled bindings, so SmartOk, Path and Capacity resolve by name from
    /// whatever DataContext is set.
    /// </summary>
    public DiskBox()
    {
        InitializeComponent();
    }
}
