using Avalonia.Controls;

namespace DravoTec.Controls.ControlPanel;

public partial class ControlView : UserControl
{
    public ControlView()
    {
        // Loads the XAML layout; its bindings expect an AppContext DataContext.
        InitializeComponent();
    }
}
