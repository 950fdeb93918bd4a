/*
 * Creates the Virtualization user control and loads its layout from the paired markup in the
 * constructor.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace DravoTec.Controls.ControlPanel.Dashboards;

public partial class Virtualization : UserControl
{
    public Virtualization()
    {
        InitializeComponent();
    }
}
