/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace DravoTec.Controls.Installer;

public partial class ServiceImagesLoading : UserControl
{
    public ServiceImagesLoading()
    {
        InitializeComponent();
    }
}
