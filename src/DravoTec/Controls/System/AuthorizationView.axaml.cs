/*
 * Avalonia code-behind whose two button handlers hand off to the SessionContext bound as
 * DataContext and await its asynchronous login.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Interactivity;
using DravoTec.DataSource;

namespace DravoTec.Controls.System;

public partial class AuthorizationView : UserControl
{
    public AuthorizationView()
    {
        InitializeComponent();
    }
    
    private async void LoginButton_OnClick(object sender, RoutedEventArgs e)
    {
        var context = DataContext as SessionContext;
        // If DataContext is null or not a SessionContext, the click does nothing.
        if (context == null)
            return;
        
        // Nothing here catches exceptions from this await in an async void handler.
        await context.LoginAsync();
    }
    
    private async void RegisterButton_OnClick(object sender, RoutedEventArgs e)
    {
        var context = DataContext as SessionContext;
        if (context == null)
            return;
        
        await context.LoginAsync();
    }
}
