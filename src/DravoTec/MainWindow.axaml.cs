/*
 * Main window whose layout comes from its markup, loaded by InitializeComponent.
 */
using Avalonia.Controls;
using Avalonia.Media;

namespace DravoTec;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }
}
