/*
 * Starts the desktop UI. Once the framework is ready, it takes the REST endpoint from an
 * environment variable or the default, then builds a 1024x768 main window bound to a shared data
 * context. It cancels that context's token when the app exits or shutdown is requested. On every
 * display change the window is re-laid out, and for the default endpoint it is also stretched to
 * the screen and maximized.
 */
using System;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using NLog;
using DravoTec.DataSource;
using DravoTec.Helpers;

namespace DravoTec
{
    public class App : Avalonia.Application
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// True when the endpoint differs from the default URL; it makes display changes skip the
        /// full-screen resize.
        /// </summary>
        private bool _remoteAgent;
        /// <summary>
        /// Its token is handed to the AppContext and cancelled in OnExit.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new();

        public override void Initialize()
        {
            AvaloniaXamlLoader.Load(this);
        }

        public override void OnFrameworkInitializationCompleted()
        {
            _logger.Info("Starting Eldalin Unified Protection UI");
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                lifetime.Exit += OnExit;
                // Both events share one handler; calling Cancel again on an already cancelled
                // source has no further effect.
                lifetime.ShutdownRequested += OnExit;
                var apiUrl = Environment.GetEnvironmentVariable(Constants.EnvironmentDefaultApiUrl) ?? Constants.ApiUrl;
                // An override set to exactly the default URL still counts as local.
                if (apiUrl != Constants.ApiUrl)
                {
                    _logger.Info("Eldalin Unified Protection RestAPI endpoint: " + apiUrl);
                    _remoteAgent = true;
                }
                lifetime.MainWindow = new MainWindow
                {
                    Height = 768, Width = 1024, DataContext = new DataSource.AppContext(apiUrl, _cancellationTokenSource.Token), WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                // Run once directly so the screen size is applied at startup, before any change
                // event fires; the sender is not used.
                ReactOnDisplayChange(null, EventArgs.Empty);
                lifetime.MainWindow.Screens.Changed += ReactOnDisplayChange;
            }

            base.OnFrameworkInitializationCompleted();
        }

        private void OnExit(object? sender, EventArgs e)
        {
            _logger.Info("Shutting down Eldalin Unified Protection UI");
            _cancellationTokenSource.Cancel();
        }

        private void ReactOnDisplayChange(object? sender, EventArgs e)
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
            {
                if (lifetime.MainWindow == null)
                {
                    return;
                }
                
                _logger.Info($"Display change detected (remote: {_remoteAgent})");
                lifetime.MainWindow.InvalidateMeasure();
                if(_remoteAgent)
                {
                    return;
                }
            
                // Falls back to the first listed screen when none is primary; with no screens at
                // all the window keeps its 1024x768 startup size.
                var activeScreen = lifetime.MainWindow.Screens.Primary ?? lifetime.MainWindow.Screens.All.FirstOrDefault();
                if (activeScreen == null)
                {
                    return;
                }
            
                lifetime.MainWindow.Height = activeScreen.Bounds.Height;
                lifetime.MainWindow.Width = activeScreen.Bounds.Width;
                lifetime.MainWindow.WindowState = WindowState.Maximized;
                _logger.Info("Window size set to full screen");
                _logger.Info("Current window size: {0}x{1}", lifetime.MainWindow.Width, lifetime.MainWindow.Height);
            }
        }
    }
}
