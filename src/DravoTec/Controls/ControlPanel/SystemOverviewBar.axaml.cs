/*
 * Avalonia user control whose code only loads its layout from the paired markup file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Markup.Xaml;

namespace DravoTec.Controls.ControlPanel;

public partial class SystemOverviewBar : UserControl
{
    public SystemOverviewBar()
    {
        // Builds the children declared in markup, so code that uses them must run after this call.
        this.InitializeComponent();
    }
}
