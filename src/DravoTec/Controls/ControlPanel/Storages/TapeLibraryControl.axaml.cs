/*
 * Code-behind for a tape library panel whose two button handlers take the clicked button's
 * DataContext as a TapeLibraryContext and await its load or unload call, silently ignoring events
 * from other senders or contexts.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using DravoTec.DataSource;

namespace DravoTec.Controls.ControlPanel.Storages;

public partial class TapeLibraryControl: UserControl
{
    public TapeLibraryControl()
    {        
        InitializeComponent();
    }

    private async void LoadLibrary(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
            return;

        if (button.DataContext is not TapeLibraryContext context)
            return;

        await context.LoadLibraryAsync();
    }

    /// <summary>
    /// Same checks as LoadLibrary, but unloads the library.
    /// </summary>
    private async void UnloadLibrary(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button button)
            return;

        if (button.DataContext is not TapeLibraryContext context)
            return;

        await context.UnloadLibraryAsync();
    }

}
