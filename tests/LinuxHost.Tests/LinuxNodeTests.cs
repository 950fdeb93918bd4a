/*
 * Integration tests of the Linux host layer, run against the stub tools behind LinuxNodeFixture,
 * which supplies one LinuxNode per class and the path of the stubs' state.json. They cover stored
 * configuration, node status derived from working mode and storage, volume groups and volumes,
 * netplan commit, save, rollback and YAML reading, container services under systemd, system
 * account login, and certificate files. Tests that need an untouched machine call UseFreshHost
 * first, and others undo their files, users or services in finally blocks.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using HostDefinition;
using HostDefinition.Cluster;
using HostDefinition.Networking;
using HostDefinition.Services;
using HostDefinition.Storage;
using LinuxHost;
using LinuxHost.Extensions;
using LinuxHost.NetplanConfiguration;
using Xunit;

namespace LinuxHost.Tests;

public class LinuxNodeTests : IClassFixture<LinuxNodeFixture>
{
    private readonly LinuxNodeFixture _fixture;
    private readonly LinuxNode _node;

    public LinuxNodeTests(LinuxNodeFixture fixture)
    {
        _fixture = fixture;
        _node = fixture.Node;
    }

    [Fact]
    public async Task ConfigurationIsStoredAndOverwritten()
    {
        // A missing key reads as an empty string rather than null or an exception.
        Assert.Equal(string.Empty, await _node.GetConfigurationAsync("test:missing"));

        await _node.SetConfigurationAsync("test:key", "first");
        // A second set overwrites the first, so only one value is kept for the key.
        await _node.SetConfigurationAsync("test:key", "second");

        Assert.Equal("second", await _node.GetConfigurationAsync("test:key"));
    }

    [Fact]
    public async Task StatusFollowsWorkingModeAndStorage()
    {
        // Resets the stub machine so groups or settings left by other tests do not affect the
        // status.
        _fixture.UseFreshHost();
        await _node.RefreshNodeStatusAsync();
        Assert.Equal(ENodeConfigurationStatus.Unknown, _node.ConfigurationStatus);

        // The working mode is read under the key GarbeTix writes; the test address answers.
        await _node.SetConfigurationAsync(ConfigurationKey.DemilitarizedZoneEnabled, false.ToString());
        // The working mode alone, stored as the string "False", moves the status to
        // NetworkConfigured.
        await _node.RefreshNodeStatusAsync();
        Assert.Equal(ENodeConfigurationStatus.NetworkConfigured, _node.ConfigurationStatus);

        await createStorageAsync(ERaidLevel.Striping);
        await _node.RefreshNodeStatusAsync();
        Assert.Equal(ENodeConfigurationStatus.StorageConfigured, _node.ConfigurationStatus);
    }

    [Fact]
    public async Task StorageGroupGetsMirroredVolumeMountedAtStorage()
    {
        _fixture.UseFreshHost();
        var disks = await _node.DiskManager.GetPhysicalDisksAsync().ToListAsync();
        // /dev/sda counts as initialized before anything has been created.
        Assert.True(disks.Single(d => d.Path == "/dev/sda").IsInitialized);

        var volume = await createStorageAsync(ERaidLevel.Mirroring);

        // Exactly one group exists, holding only the two disks passed in.
        var group = await _node.DiskManager.GetVirtualDiskGroupsAsync().SingleAsync();
        var found = group.VirtualDisks.Single();
        Assert.Equal(["/dev/sdb", "/dev/sdc"], group.PhysicalDisks.Select(d => d.Path));
        Assert.Equal(ERaidLevel.Mirroring, found.Options.RaidLevel);
        Assert.Equal(1, found.Options.Mirrors);
        // Mirroring halves the usable space: capacity must be no more than half the group's and at
        // most 8 MiB below it, so a 2 GiB group allows 1016 to 1024 MiB.
        Assert.InRange(found.Capacity, group.Capacity / 2 - (8 << 20), group.Capacity / 2);
        Assert.Equal(["/mnt/storage"], found.MountPoints);
        Assert.Equal(volume.Path, found.Path);
        // Putting /dev/sdb into the group marks it initialized.
        Assert.True((await _node.DiskManager.GetPhysicalDisksAsync().SingleAsync(d => d.Path == "/dev/sdb")).IsInitialized);
    }

    [Fact]
    public async Task StorageRefusesDisksInUseRaidLevelsTheDisksCannotCarryAndTakenVolumeNames()
    {
        _fixture.UseFreshHost();
        var disks = await _node.DiskManager.GetPhysicalDisksAsync().ToListAsync();

        // /dev/sda is refused as a group member.
        await Assert.ThrowsAsync<HostException>(() =>
            _node.DiskManager.CreateVirtualDiskGroupAsync("eldalin-vg", disks.Where(d => d.Path == "/dev/sda")));

        var group = await _node.DiskManager.CreateVirtualDiskGroupAsync("eldalin-vg",
            disks.Where(d => d.Path is "/dev/sdb" or "/dev/sdc"));
        // Striped parity is refused on this two-disk group.
        await Assert.ThrowsAsync<HostException>(() =>
            group.CreateVirtualDiskAsync("eldalin-lv", 100, new VolumeOptions { RaidLevel = ERaidLevel.StripedParity }));

        // A name the group already holds is refused instead of formatting the volume that has it.
        await group.CreateVirtualDiskAsync("vol1", 50, new VolumeOptions());
        await Assert.ThrowsAsync<HostException>(() => group.CreateVirtualDiskAsync("vol1", 10, new VolumeOptions()));
    }

    [Fact]
    public async Task NetworkChangesAreCommittedSavedAndRolledBack()
    {
        try
        {
            // The stub machine offers an adapter named eth0.
            var device = (await _node.NetworkManager.GetNetworkDevicesAsync()).Single(d => d.Name == "eth0");

            await updateAddressAsync(device, "10.20.30.40/24");
            await _node.NetworkManager.CommitAsync();
            // Commit writes only the runtime file under /run/netplan and the stub state; the
            // persistent file under /etc/netplan appears only after SaveAsync.
            Assert.Contains("10.20.30.40/24", File.ReadAllText("/run/netplan/eth0.yaml"));
            Assert.False(File.Exists("/etc/netplan/eth0.yaml"));
            Assert.Contains("10.20.30.40/24", File.ReadAllText(_fixture.StatePath));

            await _node.NetworkManager.SaveAsync();
            Assert.Contains("10.20.30.40/24", File.ReadAllText("/etc/netplan/eth0.yaml"));

            await updateAddressAsync(device, "10.99.99.99/16");
            await _node.NetworkManager.CommitAsync();
            // After rollback the runtime file is gone, the saved address is back, and the newer
            // address appears in neither the device list nor the stub state.
            await _node.NetworkManager.RollbackAsync();

            Assert.False(File.Exists("/run/netplan/eth0.yaml"));
            var addresses = (await _node.NetworkManager.GetNetworkDevicesAsync()).Single(d => d.Name == "eth0")
                .Configuration!.Addresses.Select(a => $"{a.Address}/{a.Netmask}").ToList();
            Assert.Contains("10.20.30.40/24", addresses);
            Assert.DoesNotContain("10.99.99.99/16", addresses);
            Assert.DoesNotContain("10.99.99.99", File.ReadAllText(_fixture.StatePath));
        }
        finally
        {
            // Both netplan files are removed even when an assert fails, so other tests start
            // without an eth0 override.
            File.Delete("/etc/netplan/eth0.yaml");
            File.Delete("/run/netplan/eth0.yaml");
        }
    }

    [Fact]
    public void EthernetYamlKeepsStaticIpv6Addresses()
    {
        NetworkAddress.TryParse("2001:db8::10/64", out var address);
        var device = new NetworkDevice { Name = "eth1", Type = EDeviceType.Ethernet, Configuration = new NetworkConfiguration { Addresses = [address] } };
        // The ethernet YAML keeps the IPv6 address with its prefix length.
        Assert.Contains("2001:db8::10/64", device.ToYaml());
    }

    [Fact]
    public void NetplanFilesAreReadPastABrokenFileAndABondWithoutMode()
    {
        var directory = Directory.CreateTempSubdirectory().FullName;
        // a.yaml is not valid YAML, and reading must skip it and still return the devices from
        // b.yaml.
        File.WriteAllText(Path.Combine(directory, "a.yaml"), "network: [");
        File.WriteAllText(Path.Combine(directory, "b.yaml"), "network:\n  bonds:\n    bond0:\n      interfaces: [eth1, eth2]\n  ethernets:\n    eth3:\n      dhcp4: true\n");

        var devices = new ConfigurationReader(directory).GetConfiguredDevices().ToList();
        // A bond without a mode key is read as RoundRobin.
        Assert.Equal(EBondingMode.RoundRobin, devices.Single(d => d.Name == "bond0").Bonding!.Mode);
        Assert.Contains(devices, d => d.Name == "eth3");
    }

    [Fact]
    public async Task ServiceRunsItsContainerUnderSystemd()
    {
        var manager = _node.ServiceManager;
        // An eight-character random suffix keeps the service name unique across runs.
        var name = "eldalin-test-" + Guid.NewGuid().ToString("N")[..8];
        // Looking up an unknown service throws InvalidOperationException rather than returning
        // null.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.GetServiceAsync(name));

        var created = await manager.CreateServiceAsync(new Service
        {
            Name = name,
            Type = EServiceProviderType.Container,
            Configuration = new DockerContainer
            {
                Image = "eldalin/test:latest",
                Ports = ["8080:80"],
                EnvironmentVariables = new() { { "URLS", "https://+:443;http://+:80" } },
                PostRunAction = "update-ca-certificates"
            }
        });
        Assert.Equal(created.Id, (await manager.GetServiceAsync(name)).Id);

        // The service exists before its image does; availability becomes true only after the
        // archive is imported.
        Assert.False(await manager.IsImageAvailableAsync("eldalin/test:latest"));
        await manager.ImportDockerImageAsync(writeImageArchive("eldalin/test:latest"), default);
        Assert.True(await manager.IsImageAvailableAsync("eldalin/test:latest"));

        try
        {
            await manager.EnableServiceAsync(created.Id);
            await manager.StartServiceAsync(created.Id);
            var container = readState().GetProperty("containers").GetProperty(name);
            Assert.Equal("running", container.GetProperty("state").GetString());
            // The stub records docker options by flag, so the variable appears under -e as
            // NAME=value with its semicolon intact.
            Assert.Equal("URLS=https://+:443;http://+:80", container.GetProperty("options").GetProperty("-e")[0].GetString());
            // The post-run action is recorded as a command run inside the container.
            Assert.Equal("update-ca-certificates", container.GetProperty("exec")[0][0].GetString());
            // Enabling adds the unit name, the service name plus .service, to the stubs' enabled
            // list.
            Assert.Contains($"{name}.service", readState().GetProperty("enabled").EnumerateArray().Select(e => e.GetString()));

            await manager.StopServiceAsync(created.Id);
            // Stopping removes the container from the stub state instead of marking it stopped.
            Assert.False(readState().GetProperty("containers").TryGetProperty(name, out _));
        }
        finally
        {
            await manager.DeleteServiceAsync(created.Id);
        }

        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.GetServiceAsync(created.Id));
        // Deleting the service also removes its systemd unit file.
        Assert.False(File.Exists($"/etc/systemd/system/{name}.service"));
    }

    [Fact]
    public async Task SystemAccountNeedsItsPassword()
    {
        const string username = "eldalin-test-admin";
        // Creates a real account with no home directory, in the sudo group, with a GECOS field
        // whose first comma-separated part is the full name.
        run($"useradd -M -G sudo -c 'Test Admin,,,' {username} && echo '{username}:Right-Pass1' | chpasswd");
        try
        {
            var user = await _node.UserManager.GetUserInfoAsync(username, "Right-Pass1", string.Empty);
            Assert.Equal(username, user.Username);
            // Name is the GECOS field up to the first comma, so 'Test Admin,,,' gives Test Admin.
            Assert.Equal("Test Admin", user.Name);

            // Any exception type is accepted for a wrong password.
            await Assert.ThrowsAnyAsync<Exception>(() => _node.UserManager.GetUserInfoAsync(username, "wrong", string.Empty));
        }
        finally
        {
            // The account is always removed, even when an assert fails.
            run($"userdel {username}");
        }
    }

    [Fact]
    public void CertificatesAreCreatedOnceAndChainToTheAuthority()
    {
        const string directory = "/srv/eldalin/.certificates";
        var authority = File.ReadAllText(Path.Combine(directory, "ca.crt"));
        var pfx = File.ReadAllBytes(Path.Combine(directory, "licensing-service.pfx"));

        // A second node over the same files keeps them.
        _ = new LinuxNode(new CancellationToken(true));
        Assert.Equal(authority, File.ReadAllText(Path.Combine(directory, "ca.crt")));
        Assert.Equal(pfx, File.ReadAllBytes(Path.Combine(directory, "licensing-service.pfx")));

        // The PFX has an empty password, and only the server certificate carries a private key.
        var chain = X509CertificateLoader.LoadPkcs12Collection(pfx, string.Empty);
        var server = chain.Single(c => c.HasPrivateKey);
        var ca = X509Certificate2.CreateFromPem(authority);
        Assert.Equal(ca.Subject, server.Issuer);
        // The host name may be the subject's DNS name or one of the subject alternative names, so
        // both are joined and searched.
        Assert.Contains("panel.xcm.eldalin.com", server.GetNameInfo(X509NameType.DnsName, false) + string.Join(",",
            server.Extensions.OfType<X509SubjectAlternativeNameExtension>().SelectMany(e => e.EnumerateDnsNames())));
        using var verify = new X509Chain();
        // Only the node's own authority is trusted and revocation checking is off, so the chain is
        // built from these two certificates alone.
        verify.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        verify.ChainPolicy.CustomTrustStore.Add(ca);
        verify.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        Assert.True(verify.Build(server));
    }

    [Fact]
    public void AuthorityKeyIsCreatedReadableByItsOwnerOnly()
    {
        // Deleting the key and the PFX makes the next node create them again.
        File.Delete("/srv/eldalin/.certificates/ca.key");
        File.Delete("/srv/eldalin/.certificates/licensing-service.pfx");

        using var cancellation = new CancellationTokenSource();
        _ = new LinuxNode(cancellation.Token);
        cancellation.Cancel();
        // The new key must be readable and writable by its owner only, with no group or other
        // access.
        Assert.Equal(UnixFileMode.UserRead | UnixFileMode.UserWrite, File.GetUnixFileMode("/srv/eldalin/.certificates/ca.key"));
    }

    private async Task<VirtualDisk> createStorageAsync(ERaidLevel raidLevel)
    {
        var disks = (await _node.DiskManager.GetPhysicalDisksAsync().ToListAsync()).Where(d => d.Path is "/dev/sdb" or "/dev/sdc");
        var group = await _node.DiskManager.CreateVirtualDiskGroupAsync("eldalin-vg", disks);
        var volume = await group.CreateVirtualDiskAsync("eldalin-lv", 100, new VolumeOptions { RaidLevel = raidLevel });
        // Mounts the volume at /mnt/storage, then deletes the systemd mount unit for that path so
        // it does not outlive the test.
        await _node.DiskManager.AddMountPointAsync(volume, "/mnt/storage");
        File.Delete("/etc/systemd/system/mnt-storage.mount");

        return volume;
    }

    private async Task updateAddressAsync(NetworkDevice device, string address)
    {
        // The route sends the any-address destination through the parsed address itself, with
        // metric 100.
        NetworkAddress.TryParse(address, out var parsed);
        device.Configuration = new NetworkConfiguration
        {
            Addresses = [parsed],
            Routes = [new NetworkRoute { Destination = new NetworkAddress { Address = IPAddress.Any }, Gateway = parsed.Address, Metric = 100 }]
        };
        await _node.NetworkManager.UpdateNetworkDeviceAsync(device);
    }

    /// <summary>
    /// Parsed fresh on each call so it reflects the stubs' latest write.
    /// </summary>
    private JsonElement readState() => JsonDocument.Parse(File.ReadAllText(_fixture.StatePath)).RootElement;

    /// <summary>
    /// A minimal docker save archive: manifest.json naming the image's config and tag.
    /// </summary>
    private static string writeImageArchive(string tag)
    {
        var path = Path.GetTempFileName();
        // The using block closes the archive before the path is returned.
        using (var writer = new TarWriter(File.Create(path)))
        {
            // Two entries: a manifest giving the config file name, the tag and no layers, and an
            // empty JSON config.
            foreach (var (name, content) in new[] { ("manifest.json", $"[{{\"Config\":\"c0ffee.json\",\"RepoTags\":[\"{tag}\"],\"Layers\":[]}}]"), ("c0ffee.json", "{}") })
                writer.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(content)) });
        }

        return path;
    }

    private static void run(string command)
    {
        using var process = Process.Start("/bin/bash", ["-c", command]);
        process.WaitForExit();
        // A non-zero exit from the bash command fails the test, for example when useradd finds the
        // account already there.
        Assert.Equal(0, process.ExitCode);
    }
}
