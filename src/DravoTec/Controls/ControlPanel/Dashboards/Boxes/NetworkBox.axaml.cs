using Avalonia.Controls;

namespace DravoTec.Controls.ControlPanel.Dashboards.Boxes;

public partial class NetworkBox : UserControl
{
    /// <summary>
    /// Layout and bindings live in NetworkBox.axaml; DataContext must be a NetworkAdapter.
    /// </summary>
    public NetworkBox()
    {
        // Loads the XAML; without it the control stays empty.
        InitializeComponent();
    }
}
