/*
 * Code-behind for an Avalonia user control that only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace DravoTec.Controls.System;

public partial class AppView : UserControl
{
	public AppView()
	{
		InitializeComponent();
	}
}
