/*
 * Loads the control's content from its markup through InitializeComponent and adds no logic of its
 * own.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Styling;

namespace DravoTec.Controls.Custom;

public partial class RingSpinner : UserControl
{
    public RingSpinner()
    {
        InitializeComponent();
    }
}
