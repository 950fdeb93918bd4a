/*
 * Checks three AppleHost parts in isolation. UUIDv5 must turn a fixed namespace and name into one
 * fixed value. NetworkServiceReader must read device JSON files from a directory, skip unreadable
 * files and give nothing for a missing directory. ServiceManager must store a service in its
 * database file, find it by name and throw InvalidOperationException for an unknown name or a
 * second create of the same service.
 */
using System.Net;
using System.Text.Json;
using AppleHost;
using AppleHost.Helpers;
using AppleHost.NetworkConfiguration;
using HostDefinition.Networking;
using HostDefinition.Services;
using Xunit;

namespace AppleHost.Tests;

public class AppleHostTests
{
    [Fact]
    public void UUIDv5_MatchesDnsNamespaceExample()
    {
        var dns = new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8");
        // A fixed namespace and name must always give this exact UUID, so any change to hashing or
        // byte layout fails here.
        Assert.Equal(new Guid("2ed6657d-e927-568b-95e1-2665a8aea6a2"), UUIDv5.Create(dns, "www.example.com"));
    }

    [Fact]
    public void NetworkServiceReader_ReadsSavedDeviceFiles_SkipsBrokenOnes()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var device = new NetworkDevice
        {
            Id = Guid.NewGuid(), Name = "en0", Type = EDeviceType.Ethernet,
            Configuration = new HostDefinition.Networking.NetworkConfiguration
            {
                Addresses = [new NetworkAddress { Address = IPAddress.Parse("192.168.1.10"), Netmask = 24 }],
                Routes = [new NetworkRoute { Gateway = IPAddress.Parse("192.168.1.1") }],
                Nameservers = ["192.168.1.1"]
            }
        };
        // Written as AppleNetworkManager saves it.
        File.WriteAllText(Path.Combine(dir, "en0.json"), JsonSerializer.Serialize(device, new JsonSerializerOptions { WriteIndented = true }));
        // Not valid JSON; the reader must skip it rather than throw, which Assert.Single below
        // checks.
        File.WriteAllText(Path.Combine(dir, "broken.json"), "{ not json");

        var read = Assert.Single(new NetworkServiceReader(null!, dir).GetConfiguredDevices());

        Assert.Equal((device.Id, "en0"), (read.Id, read.Name));
        // Checks that the address survives the JSON round trip, not just the id and name.
        Assert.Equal(IPAddress.Parse("192.168.1.10"), read.Configuration!.Addresses[0].Address);
        Assert.Equal(24, read.Configuration.Addresses[0].Netmask);
        Assert.Equal(IPAddress.Parse("192.168.1.1"), read.Configuration.Routes[0].Gateway);
        // A directory that does not exist gives an empty result, not an exception.
        Assert.Empty(new NetworkServiceReader(null!, Path.Combine(dir, "missing")).GetConfiguredDevices());
    }

    [Fact]
    public async Task ServiceManager_StoresServices_MissingNameThrowsInvalidOperation()
    {
        // A fresh temporary directory, so each run starts with an empty database.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "services.db");
        using var manager = new ServiceManager(null!, path);
        // Lookup before any create must throw rather than return null.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.GetServiceAsync("eldalin-storage"));

        var created = await manager.CreateServiceAsync(new Service
        {
            Name = "eldalin-storage", Type = EServiceProviderType.Container,
            Configuration = new DockerContainer { Image = "zenko/cloudserver", Ports = ["9000:8000"] }
        });

        var found = await manager.GetServiceAsync("eldalin-storage");
        Assert.Equal(created.Id, found.Id);
        // The port list must come back on a configuration that reads back as a DockerContainer.
        Assert.Equal(["9000:8000"], Assert.IsType<DockerContainer>(found.Configuration).Ports);
        // Creating the service a second time, with its Id now set, must throw.
        await Assert.ThrowsAsync<InvalidOperationException>(() => manager.CreateServiceAsync(found));
    }
}
