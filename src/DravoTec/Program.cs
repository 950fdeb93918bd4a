/*
 * Entry point: configures App with platform detection, the Inter font and trace logging, then runs
 * it under the classic desktop lifetime with the command-line args.
 */
using System;
using Avalonia;
using Avalonia.Media;
using NLog;

namespace DravoTec;

internal class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        var app = BuildAvaloniaApp();
        app.StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
