using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;

using DravoTec.Helpers;


namespace DravoTec.Controls.ControlPanel.Dashboards.Boxes
{
    public partial class VolumeBox : UserControl
    {
        /// <summary>
        /// Code-behind only loads the XAML; name, usage bar and capacity text all come from
        /// bindings to the Volume.
        /// </summary>
        public VolumeBox()
        {
            // Must run first so the bindings and the CapacityConverter resource exist before the
            // tile is shown.
            InitializeComponent();
        }
    }
}
