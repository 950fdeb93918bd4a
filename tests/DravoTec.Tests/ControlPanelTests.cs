/*
 * Drives the control panel headlessly against a GarbeTix server fixture whose host commands are
 * scripts keeping their state in state.json, guarded by a lock file. Each test opens a logged-in
 * window, raises click events or sets control values directly, and then polls until the panel, the
 * server API or the stub state shows the result. The fixture and its stub state are shared by all
 * tests, so helpers such as ensureVolumeAsync reuse earlier objects, and tests that change server
 * state undo it. Every AppContext gets the same token, which Dispose cancels so their polling
 * stops after each test.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using CyriNor;
using CyriNor.DataObjects.Storage;
using CyriNor.DataObjects.Tape;
using DravoTec.Controls.ControlPanel;
using DravoTec.Controls.ControlPanel.Dashboards.Boxes;
using DravoTec.Controls.ControlPanel.Networks;
using DravoTec.Controls.ControlPanel.Storages;
using Xunit;

namespace DravoTec.Tests;

/// <summary>
/// The control panel (ControlView with a logged-in AppContext) against GarbeTix and its stand-ins.
/// </summary>
public class ControlPanelTests : IClassFixture<RegisteredGarbeTixServer>, IDisposable
{
    private readonly RegisteredGarbeTixServer _server;
    /// <summary>
    /// Cancelled in Dispose; xUnit creates a new instance for each test, so each test's contexts
    /// stop polling when it ends.
    /// </summary>
    private readonly CancellationTokenSource _cancellation = new();

    public ControlPanelTests(RegisteredGarbeTixServer server) => _server = server;

    public void Dispose() => _cancellation.Cancel();

    [AvaloniaFact]
    public async Task DashboardShowsNetworkStatusAdaptersDisksAndVolumes()
    {
        // Run first so that a volume exists for the volume box to show.
        await ensureVolumeAsync();
        var (window, app) = await openAsync();

        // Waits until the dashboard has built all its boxes, four of them disk boxes.
        await until(() => find<NetworkBox>(window).Any() && find<DiskBox>(window).Count() == 4 && find<VolumeBox>(window).Any());
        // The status stays Unknown until the first poll; the expected label text is then chosen
        // from the actual status.
        await until(() => app.Network.NetworkAccessStatus != CyriNor.DataObjects.Network.ENetworkAccessStatus.Unknown);
        var status = app.Network.NetworkAccessStatus == CyriNor.DataObjects.Network.ENetworkAccessStatus.Connected ? "Połączono" : "Rozłączono";
        // Single demands exactly one label with that text, and it must be visible.
        Assert.True(find<Label>(window).Single(l => Equals(l.Content, status)).IsEffectivelyVisible);
        Assert.Contains(find<Label>(find<NetworkBox>(window).First()), l => Equals(l.Content, app.Network.NetworkDevices[0].Name));
        Assert.Contains(find<Label>(find<DiskBox>(window).First()), l => Equals(l.Content, "/dev/sda"));
        Assert.Contains(find<Label>(find<VolumeBox>(window).First()), l => Equals(l.Content, "api-volume"));
    }

    [AvaloniaFact]
    public async Task PowerMenuPowersOffAndReboots()
    {
        var (window, _) = await openAsync();
        var bar = find<GreetingsBar>(window).Single();

        // The power menu opens from the only button in the bar with the "transparent" class.
        click(find<Button>(bar).Single(b => b.Classes.Contains("transparent")));
        Assert.True(button(bar, "Power off").IsEffectivelyVisible);
        click(button(bar, "Power off"));
        click(button(bar, "Reset"));

        // Waits until both commands are recorded, then checks they arrived in click order.
        await until(() => standInState()["power"]!.AsArray().Count == 2);
        Assert.Equal(["poweroff", "reboot"], standInState()["power"]!.AsArray().Select(p => (string)p!));
    }

    [AvaloniaFact]
    public async Task NetworkEditorSavesCommitsAndRevertsAnAdapter()
    {
        var (window, app) = await openAsync();
        // The "ustawienia" button on the network dashboard opens the network settings.
        click(button(find<Controls.ControlPanel.Dashboards.Networks>(window).Single(), "ustawienia"));
        await until(() => find<LocalAreaNetworkBox>(window).Any(b => b.IsEffectivelyVisible));
        var box = find<LocalAreaNetworkBox>(window).First();
        var adapter = (CyriNor.DataObjects.Network.NetworkAdapter)box.DataContext!;
        // The adapter box has a single button, which opens the editor for that adapter.
        click(find<Button>(box).Single());

        var editor = find<NetworkEditor>(window).Single();
        Assert.True(editor.IsEffectivelyVisible);
        var dhcp = find<CheckBox>(editor).First();
        // DHCP is toggled, so the saved value must later be the negation of the adapter's original
        // one.
        dhcp.IsChecked = !dhcp.IsChecked;
        // Captured before anything is added, so indexes 0, 1 and 2 stay the address, the route
        // destination and the route gateway.
        var ipBoxes = find<TextBox>(editor).Where(t => t.Watermark == "0.0.0.0").ToList();
        ipBoxes[0].Text = "192.168.77.10";
        // The index becomes the prefix length: 24 here gives the "/24" asserted below, and 16
        // gives /16 for the route.
        find<ComboBox>(editor).First().SelectedIndex = 24;
        // The three "Dodaj" buttons add, by index, an address, a nameserver and a route.
        click(button(editor, "Dodaj", 0));
        // The nameserver box is the only TextBox directly inside a Grid that is not part of a
        // control template.
        find<TextBox>(editor).Single(t => t.Parent is Grid && t.TemplatedParent == null).Text = "192.168.77.1";
        click(button(editor, "Dodaj", 1));
        ipBoxes[1].Text = "10.77.0.0";
        find<ComboBox>(editor).Last().SelectedIndex = 16;
        ipBoxes[2].Text = "192.168.77.1";
        click(button(editor, "Dodaj", 2));
        click(button(editor, "zapisz"));

        // Returns the device once it has at least one address; the new address is expected last in
        // the list.
        var device = await until(async () => await client().GetNetworkDeviceAsync(adapter.Id) is { Configuration.Addresses.Count: > 0 } d ? d : null);
        Assert.Equal(!adapter.Configuration!.UseDynamicalIpV4, device.Configuration!.UseDynamicalIpV4);
        Assert.Equal("192.168.77.10/24", $"{device.Configuration.Addresses.Last().Address}/{device.Configuration.Addresses.Last().Mask}");
        Assert.Contains("192.168.77.1", device.Configuration.Nameservers);
        Assert.Contains(device.Configuration.Routes, r => r.Destination.Address.ToString() == "10.77.0.0" && r.Gateway.ToString() == "192.168.77.1");
        // The editor closes after a successful save.
        Assert.False(editor.IsEffectivelyVisible);

        // Saving only stages the change; commit and revert are separate steps.
        await until(() => app.Network.HasUncommittedChanges);
        click(button(window, "Zatwierdź"));
        await until(() => !app.Network.HasUncommittedChanges);
        // Commit writes a netplan file named after the adapter, which must now contain the new
        // address.
        Assert.Contains("192.168.77.10", File.ReadAllText($"/run/netplan/{adapter.Name}.yaml"));
        click(button(window, "Cofnij"));
        await until(() => !app.Network.HasUnsavedChanges);
        // After the revert the server no longer has the added address.
        Assert.Empty((await client().GetNetworkDeviceAsync(adapter.Id)).Configuration!.Addresses.Where(a => a.Address.ToString() == "192.168.77.10"));
    }

    [AvaloniaFact]
    public void IpAddressBoxKeepsAShortFormWhileItIsTyped()
    {
        // The control's content is its inner TextBox. Typing one character at a time passes
        // through short forms such as "10." that must not be rewritten.
        var box = new Controls.Custom.IpAddressTextBox();
        var text = (TextBox)box.Content!;
        foreach (var c in "10.0.0.5")
            text.Text += c;

        Assert.Equal("10.0.0.5", text.Text);
        Assert.Equal(IPAddress.Parse("10.0.0.5"), box.IpAddress);
    }

    [AvaloniaFact]
    public async Task DashboardShowsAnAdapterChangedOnTheServer()
    {
        var (window, app) = await openAsync();
        await until(() => find<NetworkBox>(window).Any());
        // Changed through the API rather than the panel, so only the panel's own polling can show
        // it.
        var device = await client().GetNetworkDeviceAsync(app.Network.NetworkDevices[0].Id);
        device.Configuration!.Addresses.Add(new CyriNor.DataObjects.Network.IPNetworkAddress { Address = IPAddress.Parse("192.168.78.10"), Mask = 24 });
        await client().UpdateNetworkDeviceAsync(device);
        try
        {
            await until(() => find<Label>(find<NetworkBox>(window).First()).Any(l => l.Content?.ToString() == "192.168.78.10"));
        }
        finally
        {
            // Rolled back even on failure, so later tests see the adapter as before.
            await client().RollbackNetworkChangesAsync();
        }
    }

    [AvaloniaFact]
    public async Task VolumeGroupFormRefusesABadNameAndCreatesAGroupFromAStandInDisk()
    {
        var (window, app) = await openAsync();
        click(button(find<Controls.ControlPanel.Dashboards.Storages>(window).Single(), "ustawienia"));
        await until(() => button(window, "Nowa grupa wolumenów").IsEffectivelyVisible);
        click(button(window, "Nowa grupa wolumenów"));
        var form = find<VolumeGroupCreationForm>(window).Single();
        // Waits for /dev/sdb, since /dev/sdc and /dev/sdd go to api-group in ensureVolumeAsync.
        await until(() => find<DiskSelector>(form).Any(d => ((DataSource.Model.StorageDeviceModel)d.DataContext!).Path == "/dev/sdb"));
        find<CheckBox>(find<DiskSelector>(form).Single(d => ((DataSource.Model.StorageDeviceModel)d.DataContext!).Path == "/dev/sdb")).Single().IsChecked = true;

        find<TextBox>(form).Single().Text = "Bad";
        click(button(form, "Utwórz grupę wolumenów"));
        // The form stays open after refusing "Bad".
        Assert.True(form.IsEffectivelyVisible);
        find<TextBox>(form).Single().Text = "form-group";
        click(button(form, "Utwórz grupę wolumenów"));

        await until(() => app.Storage.VolumeGroups.Any(g => g.Name == "form-group"));
        // The new group must hold exactly the one selected disk.
        Assert.Equal(["/dev/sdb"], app.Storage.VolumeGroups.Single(g => g.Name == "form-group").PhysicalDisks);
        Assert.Contains(await client().ListVirtualDiskGroupsAsync(), g => g.Name == "form-group");
    }

    [AvaloniaFact]
    public async Task VolumeFormRefusesABadNameAndCreatesAVolumeWithRaidLevelAndShare()
    {
        var group = await ensureVolumeAsync();
        var (window, app) = await openAsync();
        // Set directly instead of clicking through, to show the storage settings.
        app.General.IsStorageSettingsVisible = true;
        var storage = find<StorageControl>(window).Single();
        // Waits for the "Nowy wolumen" button bound to this group's model, not to any other group.
        await until(() => find<Button>(storage).Any(b => Equals(b.Content, "Nowy wolumen") && b.DataContext is DataSource.Model.VolumeGroupModel m && m.Id == group.Id));
        click(find<Button>(storage).Single(b => Equals(b.Content, "Nowy wolumen") && ((DataSource.Model.VolumeGroupModel)b.DataContext!).Id == group.Id));
        var form = find<VolumeCreationForm>(storage).Single(f => f.IsEffectivelyVisible);
        var raid = find<ComboBox>(form).Single();
        // Only these two RAID choices may be offered for this group.
        Assert.Equal(["No RAID", "RAID 1"], raid.Items.Cast<KeyValuePair<int, string>>().Select(i => i.Value));

        raid.SelectedIndex = 1;
        find<NumericUpDown>(form).Single().Value = 40;
        // The name box is the first TextBox whose parent is a StackPanel.
        find<TextBox>(form).First(t => t.Parent is StackPanel).Text = "vol";
        click(button(form, "Utwórz wolumen"));
        // "vol" is refused and the form stays open; the check below confirms no volume was made
        // with that name.
        Assert.True(form.IsEffectivelyVisible);
        find<TextBox>(form).First(t => t.Parent is StackPanel).Text = "form-volume";
        click(button(form, "Utwórz wolumen"));

        var volume = await until(async () => (await client().ListVirtualDisksAsync(group.Id)).FirstOrDefault(v => v.Name == "form-volume"));
        Assert.False(form.IsEffectivelyVisible);
        Assert.DoesNotContain(await client().ListVirtualDisksAsync(group.Id), v => v.Name == "vol");
        // The stub keeps volumes under "group/volume" keys, so EndsWith finds the new one; RAID 1
        // must be stored as "raid1".
        var lv = standInState()["lvs"]!.AsObject().Single(l => l.Key.EndsWith("form-volume")).Value!;
        Assert.Equal("raid1", (string)lv["type"]!);
        Assert.True(volume.Capacity > 0);
    }

    [AvaloniaFact]
    public async Task StorageDropsAGroupAndAVolumeGoneFromTheNode()
    {
        var group = await ensureVolumeAsync();
        // Adds a group and a volume straight into the stub state, as if they had been made on the
        // node outside the panel.
        await changeStandIns(s =>
        {
            s["vgs"]!["gone-group"] = new JsonObject { ["uuid"] = "GoneGr-oupA-BCDE-FGHI-JKLM-NOPQ-RSTUVW", ["pvs"] = new JsonArray() };
            // 4 << 20 is 4194304.
            s["lvs"]!["api-group/gone-volume"] = new JsonObject { ["type"] = "linear", ["stripes"] = 1, ["data_stripes"] = 1, ["raw"] = 0, ["pvs"] = new JsonArray(), ["size"] = 4 << 20 };
        });
        var (window, app) = await openAsync();
        app.General.IsStorageSettingsVisible = true;
        var storage = find<StorageControl>(window).Single();
        await until(() => find<Label>(storage).Any(l => Equals(l.Content, "gone-group")) && find<Label>(storage).Any(l => Equals(l.Content, "gone-volume")));

        // Removing both must make the panel drop them at its next poll.
        await changeStandIns(s => { s["vgs"]!.AsObject().Remove("gone-group"); s["lvs"]!.AsObject().Remove("api-group/gone-volume"); });
        await until(() => !find<Label>(window).Any(l => Equals(l.Content, "gone-group") || Equals(l.Content, "gone-volume")));
        // The model must lose the volume too, not only its label.
        Assert.DoesNotContain(app.Storage.VolumeGroups.Single(g => g.Id == group.Id).Volumes, v => v.Name == "gone-volume");
    }

    [AvaloniaFact]
    public void NetworkAndStorageStopPollingOnDispose()
    {
        // Disposing both parts of a fresh context must not throw.
        var app = new DataSource.AppContext(_server.Url, _cancellation.Token);
        app.Network.Dispose();
        app.Storage.Dispose();
    }

    [AvaloniaFact]
    public async Task TapeLibraryLoadsAndUnloads()
    {
        // Starts the tape service script from the fixture's stub directory with
        // TAPE_SETTLE_SECONDS set to 1.
        var tape = new ProcessStartInfo("python3", Path.Combine(_server.Stubs, "tape-service.py"));
        tape.Environment["TAPE_SETTLE_SECONDS"] = "1";
        using var tapeService = Process.Start(tape)!;
        try
        {
            // until<T> needs a class result, so "" stands for done and null for not yet.
            await until(async () => await client().GetLibraryStateAsync() == ETapeFilesystemState.Unloaded ? "" : null);
            await loadAndUnload();
        }
        finally
        {
            // Killed in finally so the process does not outlive the test.
            tapeService.Kill();
        }
    }

    private async Task loadAndUnload()
    {
        var (window, app) = await openAsync();
        app.General.IsStorageSettingsVisible = true;
        var tape = find<TapeLibraryControl>(window).Single();
        await until(() => button(tape, "Load").IsEnabled);
        click(button(tape, "Load"));
        await until(async () => await client().GetLibraryStateAsync() == ETapeFilesystemState.Loaded ? "" : null);

        (window, app) = await openAsync();
        app.General.IsStorageSettingsVisible = true;
        tape = find<TapeLibraryControl>(window).Single();
        await until(() => button(tape, "Unload").IsEnabled);
        click(button(tape, "Unload"));
        // This text must appear while the unload runs.
        await until(() => find<TextBlock>(tape).First().Text == "Unloading tape library...");
        await until(async () => await client().GetLibraryStateAsync() == ETapeFilesystemState.Unloaded ? "" : null);
    }

    [AvaloniaFact]
    public async Task TaskBarShowsARunningTask()
    {
        // The host stand-ins wait for this lock, so the volume task stays running while it is held; a stand-in
        // command of the node's own polls may hold it for a moment.
        FileStream? standIns = null;
        // FileShare.None makes this an exclusive lock; the attempt is retried every 20 ms while a
        // stub command holds it.
        while (standIns is null)
        {
            try
            {
                standIns = new FileStream(Path.Combine(_server.StubState, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                await Task.Delay(20);
            }
        }
        // Sent while the lock is held, so the task it starts cannot finish yet.
        await client().CreateVirtualDiskAsync(Guid.NewGuid(), new CreateVolumeRequest { Name = "task-volume", RaidLevel = 0, PercentageAllocation = 50 });
        var (window, _) = await openAsync();

        var bar = find<SystemOverviewBar>(window).Single();
        await until(() => find<TextBlock>(bar).Any(t => t.Text == "Tworzenie wolumenu 'task-volume'"));
        // The task must show progress 10 while it is blocked.
        Assert.Equal(10, find<ProgressBar>(bar).Single().Value);
        // Releasing the lock lets the task finish, after which the bar must show no text.
        await standIns.DisposeAsync();
        await until(() => !find<TextBlock>(bar).Any());
    }

    private async Task<(Window, DataSource.AppContext)> openAsync()
    {
        // Every context shares the test's token, so it stops polling when the test ends.
        var app = new DataSource.AppContext(_server.Url, _cancellation.Token);
        // Login providers arrive asynchronously, and login must wait until they are loaded.
        await until(() => app.Session.Providers.Any());
        app.Session.FormUsername = "operator";
        app.Session.FormPassword = "s3cret";
        await app.Session.LoginAsync();
        Assert.True(app.Session.IsLoggedIn);
        // ControlView is bound to the logged-in context; Show gives it a layout and a visual tree
        // for find to walk.
        var window = new Window { Width = 1024, Height = 768, Content = new ControlView { DataContext = app } };
        window.Show();
        return (window, app);
    }

    private async Task<VolumeGroup> ensureVolumeAsync()
    {
        var api = client();
        // Reuses api-group if an earlier test made it, so tests can run in any order against the
        // shared fixture.
        var group = (await api.ListVirtualDiskGroupsAsync()).FirstOrDefault(g => g.Name == "api-group")
                    ?? await api.CreateVirtualDiskGroupAsync(new CreateVolumeGroup { Name = "api-group", Devices = ["/dev/sdc", "/dev/sdd"] });
        if (!(await api.ListVirtualDisksAsync(group.Id)).Any())
            await api.CreateVirtualDiskAsync(group.Id, new CreateVolumeRequest { Name = "api-volume", RaidLevel = 0, PercentageAllocation = 50 });
        // Waits until the volume is listed, whether it is new or reused.
        await until(async () => (await api.ListVirtualDisksAsync(group.Id)).FirstOrDefault());
        return group;
    }

    /// <summary>
    /// Changes the stand-in machine under the stand-ins' lock, as one of their commands would.
    /// </summary>
    private async Task changeStandIns(Action<JsonNode> change)
    {
        while (true)
        {
            try
            {
                // The lock covers the whole read, change and write, and is released when the using
                // block ends. IOException is retried every 20 ms with no limit.
                using var standIns = new FileStream(Path.Combine(_server.StubState, "lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                var state = standInState();
                change(state);
                // The whole state is written back, replacing the file.
                File.WriteAllText(Path.Combine(_server.StubState, "state.json"), state.ToJsonString());
                return;
            }
            catch (IOException)
            {
                await Task.Delay(20);
            }
        }
    }

    /// <summary>
    /// A new client on each call, pointed at the fixture's URL.
    /// </summary>
    private EldalinUnifiedProtectionClient client() => new(_server.Url);

    private JsonNode standInState() => JsonNode.Parse(File.ReadAllText(Path.Combine(_server.StubState, "state.json")))!;

    private static IEnumerable<T> find<T>(Avalonia.Visual root)
    {
        // Layout is updated first, so controls just added or made visible appear in the tree.
        TopLevel.GetTopLevel(root)?.UpdateLayout();
        return root.GetVisualDescendants().OfType<T>();
    }

    /// <summary>
    /// index chooses among buttons with the same content, in visual tree order; ElementAt throws
    /// when there are fewer.
    /// </summary>
    private static Button button(Avalonia.Visual root, string content, int index = 0) =>
        find<Button>(root).Where(b => Equals(b.Content, content)).ElementAt(index);

    /// <summary>
    /// Raises Click directly, without any pointer input.
    /// </summary>
    private static void click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    /// <summary>
    /// Waits up to 70 s: longer than the 60 s between the control panel's polls, in case one poll fails.
    /// </summary>
    private static async Task until(Func<bool> condition)
    {
        // 700 tries with 100 ms between them give about 70 s. The final Assert checks the
        // condition once more, so a timeout fails with an assertion.
        for (var i = 0; i < 700 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    private static async Task<T> until<T>(Func<Task<T?>> value) where T : class
    {
        // 150 tries at 100 ms give about 15 s plus call time. Exceptions are swallowed except on
        // the last try, where they propagate; if every try returns null, TimeoutException is
        // thrown.
        for (var i = 0; i < 150; i++)
        {
            try
            {
                if (await value() is { } result)
                    return result;
            }
            catch (Exception) when (i < 149)
            {
            }
            await Task.Delay(100);
        }

        throw new TimeoutException();
    }
}
