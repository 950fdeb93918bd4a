/*
 * Avalonia user control whose only behavior is loading its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using DravoTec.Controls.ControlPanel;

namespace DravoTec.Controls.Installer
{
    public partial class InstallerView : UserControl
    {
        public InstallerView()
        {
            // Named child controls declared in the markup are unavailable until this call runs.
            InitializeComponent();
        }
    }
}
