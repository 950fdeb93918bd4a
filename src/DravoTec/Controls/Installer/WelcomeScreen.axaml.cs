/*
 * Avalonia control where a button click finishes setup through the SetupContext bound as that
 * button's data context.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using DravoTec.DataSource;

namespace DravoTec.Controls.Installer;

public partial class WelcomeScreen : UserControl
{
    public WelcomeScreen()
    {
        InitializeComponent();
    }

    private void FinalizeSetup_OnClick(object? sender, RoutedEventArgs e)
    {
        // Does nothing unless the sender is a Button bound to a SetupContext.
        if (sender is not Button { DataContext: SetupContext setupContext })
            return;

        // Waits synchronously for finalization and rethrows any exception it raises directly.
        setupContext.FinalizeInitialization().GetAwaiter().GetResult();
    }
}
