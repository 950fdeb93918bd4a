using Avalonia.Controls;

namespace DravoTec.Controls.ControlPanel;

public partial class Dashboard : UserControl
{
    public Dashboard()
    {
        // Loads the XAML list; its bindings read Storage and Network from AppContext.
        InitializeComponent();
    }
}
