using Avalonia.Controls;
using Avalonia.Markup.Xaml;


namespace DravoTec.Controls.ControlPanel.Storages;


public partial class DiskSelector : UserControl
{
    /// <summary>
    /// Code-behind for the XAML view; data context must be a StorageDeviceModel.
    /// </summary>
    public DiskSelector()
    {
        // Loads the XAML layout, so the bindings exist only after this call.
        this.InitializeComponent();
    }
}
