/*
 * Drives each installer step of the real InstallerView in a headless window, each test against its
 * own new GarbeTix (FreshNode) whose earlier steps are done through the API client. Results are
 * checked through the API or by reading configuration rows directly from /srv/eldalin/system.db
 * with a Python sqlite one-liner. Because headless Avalonia does not pump its own queue, the until
 * and click helpers poll conditions while running pending UI-thread jobs. FreshNode clears the
 * fixed store under /srv/eldalin before the server starts and after it stops, so these tests rely
 * on the assembly running tests one at a time.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.Runtime.CompilerServices;
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using CyriNor;
using CyriNor.DataObjects.Setup;
using CyriNor.DataObjects.System;
using DravoTec.Controls.Installer;
using Xunit;
using UiContext = DravoTec.DataSource.AppContext;

namespace DravoTec.Tests;

/// <summary>
/// Each installer step through the real InstallerView against a freshly started GarbeTix with its
/// stand-ins; the steps before it are done through the API.
/// </summary>
public class InstallerTests
{
    private const string LicenseKey = "ABCDE-12345-FGHIJ-67890";

    /// <summary>The address the installer sends with the working mode: this machine, as stubs/env.sh sets it.</summary>
    [ModuleInitializer]
    internal static void pointConnectivityTestAtThisMachine() =>
        Environment.SetEnvironmentVariable("ELDALIN_DEFAULT_TEST_ADDRESS",
            Environment.GetEnvironmentVariable("ELDALIN_DEFAULT_TEST_ADDRESS") ?? "127.0.0.1");

    [AvaloniaFact]
    public async Task WorkingMode_Isolated_IsSetAndNextStepShows()
    {
        using var node = new FreshNode();
        using var ui = new Ui(node.Url);
        await until(() => ui.Get<WorkingModeSelector>().IsVisible);

        // Clicks the second of the buttons with this label; the assertion below expects that one
        // to choose DMZ.
        await click(ui.Get<WorkingModeSelector>(), "Wybierz", 1);

        await until(() => ui.Get<ConfigureStorage>().IsVisible);
        Assert.Equal(EWorkingMode.DMZ, await node.Api.GetWorkingModeAsync());
    }

    [AvaloniaFact]
    public async Task Network_TestAddress_IsSentToTheNode()
    {
        using var node = new FreshNode();
        await node.Api.SetWorkingModeAsync(EWorkingMode.DMZ, "127.0.0.2");
        using var ui = new Ui(node.Url);
        await until(() => ui.Get<ConfigureStorage>().IsVisible);
        // The screen the status poll shows when the node's connectivity test fails.
        ui.Context.Setup.NodeStatus = ENodeStatus.WorkingModeSelected;
        var network = ui.Get<ConfigureNetwork>();
        // Waits until the network form has rendered its text box; the first one takes the test
        // address.
        await until(() => network.IsVisible && network.GetVisualDescendants().OfType<TextBox>().Any());

        network.GetVisualDescendants().OfType<TextBox>().First().Text = "127.0.0.1";
        await click(network, "Zapisz");

        await until(() => node.Configuration("eldalin-unified-protection:dmz:test-address") == "127.0.0.1");
    }

    [AvaloniaFact]
    public async Task Storage_ChosenDisksAndRaid_TaskRunsAndServicesStepShows()
    {
        using var node = new FreshNode();
        await node.Api.SetWorkingModeAsync(EWorkingMode.DMZ, "127.0.0.1");
        using var ui = new Ui(node.Url);
        var storage = ui.Get<ConfigureStorage>();
        await until(() => storage.IsVisible && storage.GetVisualDescendants().OfType<CheckBox>().Count() == 3);

        foreach (var disk in storage.GetVisualDescendants().OfType<CheckBox>().Take(2))
            disk.IsChecked = true;
        // After two disks are checked, the form is expected to select RAID 1 on its own; the test
        // only waits for that selection.
        await until(() => storage.GetVisualDescendants().OfType<ComboBox>().Single().SelectedItem is KeyValuePair<int, string> { Value: "RAID 1" });
        await click(storage, "Utwórz");

        // Sixty seconds, because the storage task runs on the node before the status moves on.
        await until(() => ui.Get<ConfigureServices>().IsVisible, 60);
        Assert.Equal(ENodeStatus.ClusterConfigured, await node.Api.GetNodeStatusAsync());
    }

    [AvaloniaFact]
    public async Task Storage_NoDiskChosen_FormSaysSo()
    {
        using var node = new FreshNode();
        await node.Api.SetWorkingModeAsync(EWorkingMode.DMZ, "127.0.0.1");
        using var ui = new Ui(node.Url);
        var storage = ui.Get<ConfigureStorage>();
        await until(() => storage.IsVisible);

        await click(storage, "Utwórz");

        // Single requires exactly one error border in the storage form.
        var error = storage.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("error"));
        await until(() => error.IsVisible);
        // The form grid stays visible and the node status is unchanged, so an empty choice was
        // stopped in the form and nothing was sent.
        Assert.True(storage.GetVisualDescendants().OfType<Grid>().First().IsVisible);
        Assert.Equal(ENodeStatus.NetworkConfigured, await node.Api.GetNodeStatusAsync());
    }

    [AvaloniaFact]
    public async Task Services_LicenceKey_TaskRunsAndImagesStepShows()
    {
        using var node = new FreshNode();
        await node.ConfigureStorage();
        using var ui = new Ui(node.Url);
        var services = ui.Get<ConfigureServices>();
        await until(() => services.IsVisible && services.GetVisualDescendants().OfType<TextBox>().Any());

        // Single requires exactly one text box in the services form, the licence key field.
        services.GetVisualDescendants().OfType<TextBox>().Single().Text = LicenseKey;
        await click(services, "Skonfiguruj");

        // The stand-in host has none of the service images yet.
        await until(() => ui.Get<ServiceImagesLoading>().IsVisible, 60);
        Assert.Equal(ENodeStatus.ServicesConfigured, await node.Api.GetNodeStatusAsync());
    }

    [AvaloniaFact]
    public async Task Services_EmptyLicenceKey_FormSaysSo()
    {
        using var node = new FreshNode();
        await node.ConfigureStorage();
        using var ui = new Ui(node.Url);
        var services = ui.Get<ConfigureServices>();
        await until(() => services.IsVisible && services.GetVisualDescendants().OfType<TextBox>().Any());

        await click(services, "Skonfiguruj");

        var error = services.GetVisualDescendants().OfType<Border>().Single(b => b.Classes.Contains("error"));
        await until(() => error.IsVisible);
        Assert.True(services.GetVisualDescendants().OfType<StackPanel>().Single(p => p.Classes.Contains("form-group")).IsVisible);
        // Configuration returns an empty string both when the row is absent and when its value is
        // empty, so either case passes here.
        Assert.Equal(string.Empty, node.Configuration("eldalin-one.license-key"));
        Assert.Equal(ENodeStatus.ClusterConfigured, await node.Api.GetNodeStatusAsync());
    }

    [AvaloniaFact]
    public async Task Finish_Finalize_MarksNodeInitialized()
    {
        using var node = new FreshNode();
        await node.ConfigureStorage();
        // With the images already loaded, the installer is expected to go past the images step to
        // the welcome screen.
        node.LoadServiceImages();
        await node.Api.SetupServicesAsync(new ServiceSetupRequest { LicenseKey = LicenseKey });
        using var ui = new Ui(node.Url);
        var finish = ui.Get<WelcomeScreen>();
        await until(() => finish.IsVisible, 60);

        await click(finish, "Zakończ konfigurację");

        // Checked right after the click, before any waiting, so the progress flag must be set
        // synchronously by the click.
        Assert.True(ui.Context.Setup.IsInProgress);
        // Written after the S3 bucket is made on the stand-in and before the reboot.
        await until(() => File.Exists("/srv/eldalin/.initialized"), 60);
    }

    private static async Task click(Control parent, string content, int index = 0)
    {
        // Content is compared with Equals, so only buttons whose content is this exact string
        // match.
        IEnumerable<Button> buttons() => parent.GetVisualDescendants().OfType<Button>().Where(b => Equals(b.Content, content));
        // Waits until at least index + 1 matching buttons exist, then raises Click directly on the
        // chosen one.
        await until(() => buttons().Count() > index);
        buttons().ElementAt(index).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
    }

    /// <summary>
    /// CallerArgumentExpression puts the condition's source text into the timeout message. The
    /// condition is checked before the deadline, so one that turns true at the last poll still
    /// passes; each wait runs queued UI-thread jobs, then sleeps 200 ms.
    /// </summary>
    private static async Task until(Func<bool> condition, int seconds = 30,
        [CallerArgumentExpression(nameof(condition))] string what = "")
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < end, "timed out: " + what);
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(200);
        }
    }

    /// <summary>The installer view in a headless window with the program's root data context.</summary>
    private sealed class Ui : IDisposable
    {
        /// <summary>
        /// Its token goes to the context; cancelling it in Dispose stops the context's background
        /// work before the window closes.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new();
        private readonly Window _window;

        public Ui(string url)
        {
            Context = new UiContext(url, _cancellation.Token);
            _window = new Window { Content = new InstallerView { DataContext = Context } };
            _window.Show();
        }

        public UiContext Context { get; }

        /// <summary>
        /// Single throws if the view holds none or more than one control of that type.
        /// </summary>
        public T Get<T>() where T : Control => _window.GetVisualDescendants().OfType<T>().Single();

        public void Dispose()
        {
            _cancellation.Cancel();
            _window.Close();
        }
    }

    /// <summary>
    /// GarbeTix with a node that has no configuration yet: the node's store under /srv/eldalin is
    /// cleared before it starts and after it stops (the host stand-ins get a new state directory from
    /// GarbeTixServer).
    /// </summary>
    private sealed class FreshNode : IDisposable
    {
        private readonly GarbeTixServer _server;

        public FreshNode()
        {
            // Cleared before the server starts, so the new node finds no configuration.
            clear();
            _server = new GarbeTixServer();
            Api = new EldalinUnifiedProtectionClient(Url);
        }

        public string Url => _server.Url;

        public EldalinUnifiedProtectionClient Api { get; }

        public async Task ConfigureStorage()
        {
            await Api.SetWorkingModeAsync(EWorkingMode.DMZ, "127.0.0.1");
            await Api.SetupStorageAsync(new StorageSetupRequest { RaidLevel = 1, Devices = ["/dev/sdb", "/dev/sdc"] });
            // Polls up to 300 times at 200 ms, about 60 seconds, before failing.
            for (var i = 0; await Api.GetNodeStatusAsync() != ENodeStatus.ClusterConfigured; i++)
            {
                Assert.True(i < 300, "storage task did not finish");
                await Task.Delay(200);
            }
        }

        /// <summary>The service images, as an update medium brings them, loaded into the docker stand-in.</summary>
        public void LoadServiceImages()
        {
            var archive = Path.Combine(_server.StubState, "images.tar");
            // The archive holds only manifest.json, whose repo tags list the images the services
            // step expects.
            using (var writer = new TarWriter(File.Create(archive)))
            {
                var manifest = "[{\"Config\":\"0123456789ab.json\",\"RepoTags\":[\"zenko/cloudserver:latest-7.70.10\"," +
                    "\"eldalin/licensing-service:latest\",\"eldalin/gitprotect-agent:latest\",\"eldalin/xba-images:latest\"]}]";
                writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "manifest.json")
                    { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(manifest)) });
            }

            run(Path.Combine(_server.Stubs, "bin", "docker"), "load", "-i", archive);
        }

        /// <summary>
        /// The name goes in as a query parameter through argv rather than into the SQL text; an
        /// absent row prints an empty line, and Trim drops the newline.
        /// </summary>
        public string Configuration(string name) => run("python3", "-c",
            "import sqlite3, sys; r = sqlite3.connect('/srv/eldalin/system.db').execute(" +
            "'select value from configurations where name = ?', (sys.argv[1],)).fetchone(); print(r[0] if r else '')", name).Trim();

        public void Dispose()
        {
            Api.Dispose();
            _server.Dispose();
            // Cleared again only after the server processes are killed, so a running node cannot
            // write the files back.
            clear();
        }

        private static void clear()
        {
            Directory.CreateDirectory("/srv/eldalin");
            // Also removes the SQLite side files and the .initialized and .s3_configuration
            // markers, so no earlier state survives; deleting an absent file is not an error.
            foreach (var name in new[] { "system.db", "system.db-shm", "system.db-wal", ".initialized", ".s3_configuration" })
                File.Delete(Path.Combine("/srv/eldalin", name));
        }

        private string run(string command, params string[] arguments)
        {
            var info = new ProcessStartInfo(command, arguments) { RedirectStandardOutput = true };
            info.Environment["ELDALIN_STUB_STATE"] = _server.StubState;
            using var process = Process.Start(info)!;
            // Output is read to the end before waiting, so a full output pipe cannot block the
            // child while the test waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, command);
            return output;
        }
    }
}
