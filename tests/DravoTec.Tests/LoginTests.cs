/*
 * Sets up the headless Avalonia application for the whole test assembly and tests the login screen
 * of the main window against live GarbeTix servers. WindowTest opens a MainWindow with a context
 * bound to a cancellation token, finds views in it, types credentials and polls with UI-thread
 * pumping. Registration tests share one unregistered server per class through a class fixture,
 * login tests a server that already has an account. Test parallelization is off for the assembly,
 * so tests that use fixed paths such as /srv/eldalin never overlap.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using CyriNor;
using DravoTec.Controls.ControlPanel;
using DravoTec.Controls.Installer;
using DravoTec.Controls.System;
using Xunit;
using AppContext = DravoTec.DataSource.AppContext;

[assembly: AvaloniaTestApplication(typeof(DravoTec.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DravoTec.Tests;

public static class TestApp
{
    /// <summary>
    /// Headless tests use this builder; the App type is the program's own.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}

/// <summary>
/// The main window with its AppContext, as App builds it for the desktop.
/// </summary>
public abstract class WindowTest : IDisposable
{
    /// <summary>
    /// One source per test instance; Dispose cancels it, ending the work of every context opened by
    /// that test.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    public void Dispose() => _cancellation.Cancel();

    protected (MainWindow Window, AppContext Context) open(string apiUrl)
    {
        var context = new AppContext(apiUrl, _cancellation.Token);
        var window = new MainWindow { DataContext = context };
        window.Show();
        return (window, context);
    }

    protected static T find<T>(Window window) where T : Visual =>
        window.GetVisualDescendants().OfType<T>().First();

    /// <summary>
    /// Polls up to 200 times at 100 ms, about 20 seconds, running UI jobs each time, then asserts
    /// the condition once more.
    /// </summary>
    protected static async Task waitUntil(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(100);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Types the credentials into the login form and clicks its visible button (login or register).
    /// </summary>
    protected static void submit(Window window, string username, string password)
    {
        // The first two text boxes, in logical order, are taken as the username and password
        // fields.
        var boxes = find<AuthorizationView>(window).GetLogicalDescendants().OfType<TextBox>().ToList();
        boxes[0].Text = username;
        boxes[1].Text = password;
        // Single requires that only one button of the form is visible, whether it is the login or
        // the register button.
        find<AuthorizationView>(window).GetVisualDescendants().OfType<Button>().Single(b => b.IsVisible)
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    protected static bool isOnNextScreen(Window window) =>
        !find<AuthorizationView>(window).IsVisible &&
        (find<InstallerView>(window).IsVisible || find<ControlView>(window).IsVisible);
}

public class WindowOpensTests : WindowTest
{
    [AvaloniaFact]
    public void Window_OpensOnTheLoginScreen()
    {
        // An address the test expects nothing to answer on, so only the initial screen can be
        // shown.
        var (window, _) = open("http://127.0.0.1:9");

        Assert.True(find<AuthorizationView>(window).IsVisible);
        Assert.False(find<InstallerView>(window).IsVisible);
        Assert.False(find<ControlView>(window).IsVisible);
    }

    [Fact]
    public async Task ApiCall_ToAnUnreachableOrSilentNode_KeepsTheCauseAndTheCancellation()
    {
        using var unreachable = new EldalinUnifiedProtectionClient("http://127.0.0.1:9");
        var failure = await Assert.ThrowsAsync<HttpRequestException>(() => unreachable.GetNodeStatusAsync());
        // The client's exception wraps the original HttpRequestException as its inner exception.
        Assert.IsType<HttpRequestException>(failure.InnerException);

        // A node that takes the connection but does not answer before the caller cancels.
        using var node = new TcpListener(IPAddress.Loopback, 0);
        node.Start();
        using var silent = new EldalinUnifiedProtectionClient($"http://127.0.0.1:{((IPEndPoint)node.LocalEndpoint).Port}");
        // The listener accepts connections but never answers, so only the 500 ms token can end the
        // call.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => silent.GetNodeStatusAsync(new CancellationTokenSource(500).Token));
    }
}

public class RegistrationTests(GarbeTixServer server) : WindowTest, IClassFixture<GarbeTixServer>
{
    [AvaloniaFact]
    public async Task Register_WhereTheProviderAllowsIt_ShowsTheNextScreen()
    {
        var (window, context) = open(server.Url);
        // Waits for the session to finish its first check and report that registration is open.
        await waitUntil(() => !context.Session.IsInAction && context.Session.IsRegistrationAvailable);

        submit(window, "admin", "first-password");

        await waitUntil(() => isOnNextScreen(window));
    }
}

public class LoginTests(RegisteredGarbeTixServer server) : WindowTest, IClassFixture<RegisteredGarbeTixServer>
{
    [AvaloniaFact]
    public async Task Login_WithTheRightPassword_ShowsTheNextScreen()
    {
        var (window, context) = open(server.Url);
        await waitUntil(() => !context.Session.IsInAction);
        Assert.False(context.Session.IsRegistrationAvailable);

        submit(window, "operator", "s3cret");

        await waitUntil(() => isOnNextScreen(window));
    }

    [AvaloniaFact]
    public async Task Login_AfterTheFirstAccountIsRegisteredElsewhere_ShowsTheNextScreen()
    {
        // A separate, unregistered server, because the class fixture already has the account.
        using var fresh = new GarbeTixServer();
        var (window, context) = open(fresh.Url);
        // The window loads while registration is still open; the account is then created behind
        // its back.
        await waitUntil(() => !context.Session.IsInAction && context.Session.IsRegistrationAvailable);
        using var client = new HttpClient();
        (await client.PostAsJsonAsync($"{fresh.Url}/api/v1/identity/register",
            new { provider = 1, username = "operator", password = "s3cret" })).EnsureSuccessStatusCode();

        // Clicks whichever button is visible, and the test expects the next screen either way.
        submit(window, "operator", "s3cret");

        await waitUntil(() => isOnNextScreen(window));
    }

    [AvaloniaFact]
    public async Task Login_WithAWrongPassword_ShowsTheError()
    {
        var (window, context) = open(server.Url);
        await waitUntil(() => !context.Session.IsInAction);

        submit(window, "operator", "wrong");
        // There is no positive state to wait for, so the test sleeps a fixed two seconds and pumps
        // the UI once before asserting.
        await Task.Delay(2000);
        Dispatcher.UIThread.RunJobs();

        Assert.False(context.Session.IsLoggedIn);
        Assert.True(find<AuthorizationView>(window).IsVisible);
        Assert.True(find<AuthorizationView>(window).GetVisualDescendants().OfType<Border>()
            .Single(b => b.Classes.Contains("error")).IsEffectivelyVisible);
        Assert.False(isOnNextScreen(window));
    }
}
