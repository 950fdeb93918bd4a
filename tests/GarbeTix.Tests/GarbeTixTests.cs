/*
 * End-to-end tests that drive the HTTP API under api/v1/ through the shared fixture's in-process
 * client, with stub tools and services behind the node. Every response is a GenericResponse
 * envelope. getAsync returns it directly, postAsync also returns the status code for error cases,
 * and waitForTaskAsync polls long-running operations by task ID until they complete. All tests
 * share one node, database and stub state, so changes one test makes, such as a registered user or
 * power actions, remain visible to the others.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Amazon.Runtime;
using Amazon.S3;
using CyriNor.DataObjects.Identity;
using CyriNor.DataObjects.Network;
using CyriNor.DataObjects.Setup;
using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.Storage;
using CyriNor.DataObjects.System;
using CyriNor.DataObjects.Tape;
using CyriNor.DataObjects.Task;
using CyriNor.Helpers;
using GarbeTix.TaskManager;
using HostDefinition.Services;
using JsonWebTokens;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarbeTix.Tests;

/// <summary>
/// Joins the collection so the class receives the shared fixture and never runs alongside other
/// members of the collection.
/// </summary>
[Collection("GarbeTix")]
public class GarbeTixTests
{
    private const string Api = "api/v1/";
    private readonly GarbeTixFixture _fixture;
    private readonly HttpClient _client;

    public GarbeTixTests(GarbeTixFixture fixture)
    {
        _fixture = fixture;
        // The client sends requests into the in-memory test server rather than over the network.
        _client = fixture.CreateClient();
    }

    [Fact]
    public async Task Identity_RegistersAndLogsInThroughManagementService_WithSignedClaims()
    {
        // The provider list and registration flag are read before registering, because
        // registration is no longer offered afterwards, as the last assert shows.
        Assert.Contains(EIdProvider.ManagementService, (await getAsync<EIdProvider[]>("identity/available")).Result);
        Assert.True((await getAsync<bool>("identity/ManagementService/is_registration_available")).Result);

        var request = new RegistrationRequest { Provider = EIdProvider.ManagementService, Username = "operator", Password = "s3cret" };
        var (_, registered) = await postAsync<TokenInfo>("identity/register", request);
        var (_, loggedIn) = await postAsync<TokenInfo>("identity/login",
            new LoginRequest { Provider = EIdProvider.ManagementService, Username = "operator", Password = "s3cret" });

        // Tokens are checked with the host's own signing key taken from DI, so VerifyToken throws
        // if the app signed with any other key.
        var key = _fixture.Services.GetRequiredService<IAuthorizationOptions>().SigningKey;
        var registeredClaims = JwtSecurity.VerifyToken(registered.Result.AccessToken, key);
        var claims = JwtSecurity.VerifyToken(loggedIn.Result.AccessToken, key);
        Assert.Equal("operator", claims[Constants.ClaimUsername].GetString());
        Assert.Equal("operator", claims[Constants.ClaimName].GetString());
        Assert.True(Guid.TryParse(claims[Constants.ClaimUserId].GetString(), out _));
        // Both tokens carry the same user ID, so login finds the account that registration
        // created.
        Assert.Equal(registeredClaims[Constants.ClaimUserId].GetString(), claims[Constants.ClaimUserId].GetString());
        Assert.False((await getAsync<bool>("identity/ManagementService/is_registration_available")).Result);
    }

    [Fact]
    public async Task Identity_WrongPasswordIs404_UnknownProviderIs400()
    {
        // A wrong password for the built-in root account and an unknown management-service user
        // both give 404, not 401.
        var (internalStatus, internalResponse) = await postAsync<TokenInfo>("identity/login",
            new LoginRequest { Provider = EIdProvider.Internal, Username = "root", Password = "not-the-password" });
        var (managementStatus, _) = await postAsync<TokenInfo>("identity/login",
            new LoginRequest { Provider = EIdProvider.ManagementService, Username = "nobody", Password = "wrong" });
        // The cast value is not a provider the API accepts, and the request is rejected with 400
        // and an unsuccessful envelope.
        var (unknownStatus, unknownResponse) = await postAsync<TokenInfo>("identity/login",
            new LoginRequest { Provider = (EIdProvider)7, Username = "root", Password = "x" });

        Assert.Equal(HttpStatusCode.NotFound, internalStatus);
        Assert.False(internalResponse.IsSuccess);
        Assert.Equal(HttpStatusCode.NotFound, managementStatus);
        Assert.Equal(HttpStatusCode.BadRequest, unknownStatus);
        Assert.False(unknownResponse.IsSuccess);
    }

    [Fact]
    public async Task Setup_RunsTheInstallerStepsToFinalize()
    {
        // This holds only while nothing in the fixture's fresh database has been configured.
        Assert.Equal(ENodeStatus.Empty, (await getAsync<ENodeStatus>("setup/status")).Result);

        // DMZ mode is checked through both setup/mode and cluster/is_dmz; switching back to
        // Classic still leaves the status at NetworkConfigured.
        var (_, dmz) = await postAsync<EWorkingMode>("setup/mode", new WorkingModeRequest { Mode = EWorkingMode.DMZ, TestAddress = "127.0.0.1" });
        Assert.True(dmz.IsSuccess);
        Assert.Equal(EWorkingMode.DMZ, (await getAsync<EWorkingMode>("setup/mode")).Result);
        Assert.True((await getAsync<bool>("cluster/is_dmz")).Result);
        await postAsync<EWorkingMode>("setup/mode", new WorkingModeRequest { Mode = EWorkingMode.Classic, TestAddress = "127.0.0.1" });
        Assert.False((await getAsync<bool>("cluster/is_dmz")).Result);
        Assert.Equal(ENodeStatus.NetworkConfigured, (await getAsync<ENodeStatus>("setup/status")).Result);

        // RAID level 1 over the two stub disks runs as a background task, which must reach 100
        // percent before the status becomes ClusterConfigured.
        var (_, storageTask) = await postAsync<Guid>("setup/storage", new StorageSetupRequest { RaidLevel = 1, Devices = ["/dev/sdb", "/dev/sdc"] });
        Assert.Equal(100, (await waitForTaskAsync(storageTask.Result)).Progress);
        Assert.Equal(ENodeStatus.ClusterConfigured, (await getAsync<ENodeStatus>("setup/status")).Result);
        // Finalizing before services are set up is refused with 400 instead of returning a task
        // ID.
        var (earlyStatus, early) = await postAsync<Guid>("setup/finalize", new { });
        Assert.Equal(HttpStatusCode.BadRequest, earlyStatus);
        Assert.False(early.IsSuccess);

        var (_, servicesTask) = await postAsync<Guid>("setup/services", new ServiceSetupRequest { LicenseKey = "TEST-LICENSE" });
        Assert.Equal(100, (await waitForTaskAsync(servicesTask.Result)).Progress);
        Assert.Equal(ENodeStatus.ServicesConfigured, (await getAsync<ENodeStatus>("setup/status")).Result);
        // Services are configured, but their images are not there yet.
        Assert.False((await getAsync<bool>("cluster/are_images_available")).Result);

        // The images come on an update medium; the node moves on by itself.
        var package = await _fixture.PackImagesAsync("zenko/cloudserver:latest-7.70.10", "eldalin/xba-images:latest", "eldalin/gitprotect-agent:latest");
        _fixture.InsertMedium(package);
        // Polls up to 100 times at 200 ms, about 20 seconds; the assert after the loop fails if
        // ServicesInstalled never arrives.
        for (var i = 0; i < 100 && (await getAsync<ENodeStatus>("setup/status")).Result != ENodeStatus.ServicesInstalled; i++)
            await Task.Delay(200);
        Assert.Equal(ENodeStatus.ServicesInstalled, (await getAsync<ENodeStatus>("setup/status")).Result);
        Assert.True((await getAsync<bool>("cluster/are_images_available")).Result);

        var (_, finalizeTask) = await postAsync<Guid>("setup/finalize", new { });
        var finalized = await waitForTaskAsync(finalizeTask.Result);
        // Passes the task description as the failure message, so a stalled finalization shows its
        // error text.
        Assert.True(finalized.Progress == 100, finalized.Description);
        Assert.True(File.Exists("/srv/eldalin/.initialized"));
        // Finalization must end with a reboot, the last power action the stubs recorded.
        Assert.Equal("reboot", _fixture.StandInState["power"]!.AsArray().Last()!.GetValue<string>());
        // Connects to the S3 stub on port 9000 with path-style addressing; finalization must have
        // created the bucket with object lock and a default retention of 7 days.
        using var s3 = new AmazonS3Client(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = "http://127.0.0.1:9000", ForcePathStyle = true });
        Assert.Equal(7, (await s3.GetObjectLockConfigurationAsync(new() { BucketName = "eldalin" })).ObjectLockConfiguration.Rule.DefaultRetention.Days);
        // Deleting the bucket keeps it from carrying over to a later run's finalization.
        await s3.DeleteBucketAsync("eldalin");

        // Setting an answering test address is the last step, after which the status reads
        // Finished.
        await postAsync<string>("network/tester", "127.0.0.1");
        Assert.Equal(ENodeStatus.Finished, (await getAsync<ENodeStatus>("setup/status")).Result);

        // The installed package is not imported again, here on a stand-in machine without its images; a new
        // package on the same medium shows when the medium has been read.
        var machine = Environment.GetEnvironmentVariable("ELDALIN_STUB_STATE");
        // A new, empty state directory gives a machine with no images, so any image found
        // afterwards came from this second insertion.
        Environment.SetEnvironmentVariable("ELDALIN_STUB_STATE", Directory.CreateTempSubdirectory("eldalin-stubs-").FullName);
        try
        {
            // The medium carries the already-installed package again, plus a new package with a
            // single tag.
            var medium = _fixture.InsertMedium(package, await _fixture.PackImagesAsync("eldalin/extra:1"));
            // Waits until the new tag is recorded and the medium's entry under mounts is an empty
            // array; the pattern reads the state file once per check.
            for (var i = 0; i < 100 && !(_fixture.StandInState is var state && state["images"]!["eldalin/extra:1"] is not null &&
                                         state["mounts"]![medium] is JsonArray { Count: 0 }); i++)
                await Task.Delay(200);
            // Exactly one image key shows that none of the first package's three tags was imported
            // into the fresh state.
            Assert.Equal(["eldalin/extra:1"], _fixture.StandInState["images"]!.AsObject().Select(i => i.Key));
        }
        finally
        {
            // Restores the original directory so StandInState in later tests reads the fixture's
            // machine again.
            Environment.SetEnvironmentVariable("ELDALIN_STUB_STATE", machine);
        }
    }

    [Fact]
    public async Task Network_ListsEditsCommitsAndRollsBackDevices()
    {
        // Polls up to 70 times, one second apart, for the connectivity check to report Connected.
        for (var i = 0; i < 70 && (await getAsync<ENetworkAccessStatus>("network/status")).Result != ENetworkAccessStatus.Connected; i++)
            await Task.Delay(1000);
        Assert.Equal(ENetworkAccessStatus.Connected, (await getAsync<ENetworkAccessStatus>("network/status")).Result);
        Assert.NotEmpty((await getAsync<string[]>("network/ips")).Result);
        // An address that does not parse is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await postAsync<string>("network/tester", "not-an-address")).Status);

        // The first listed adapter is used, and its ID must fetch the same adapter on its own.
        var device = (await getAsync<NetworkAdapter[]>("network/devices")).Result.First();
        Assert.Equal(device.Name, (await getAsync<NetworkAdapter>($"network/device/{device.Id}")).Result.Name);

        // Replaces the whole configuration with a single static address with a 24-bit mask.
        device.Configuration = new NetworkAdapterConfiguration
        {
            Addresses = [new IPNetworkAddress { Address = IPAddress.Parse("192.0.2.10"), Mask = 24 }]
        };
        // PUT does not go through postAsync, so the envelope is read here; it echoes the adapter
        // as stored.
        var updated = await _client.PutAsJsonAsync(Api + $"network/device/{device.Id}", device);
        var result = (await updated.Content.ReadFromJsonAsync<GenericResponse<NetworkAdapter>>())!;
        Assert.Equal("192.0.2.10", result.Result.Configuration!.Addresses.Single().Address.ToString());

        // Commit writes a runtime netplan file named after the adapter, and rollback removes it.
        var file = $"/run/netplan/{device.Name}.yaml";
        Assert.True((await postAsync<object>("network/commit", new { })).Response.IsSuccess);
        Assert.Contains("192.0.2.10/24", File.ReadAllText(file));
        Assert.True((await postAsync<object>("network/rollback", new { })).Response.IsSuccess);
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task Network_UnknownDeviceIs404()
    {
        // A random GUID matches no adapter.
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(Api + $"network/device/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Storage_CreatesVolumeGroupAndVolume()
    {
        // /dev/sdd must be listed and not yet initialized before the test puts it into a group.
        Assert.Contains((await getAsync<StorageDevice[]>("storage/devices")).Result, d => d.Path == "/dev/sdd" && !d.IsInitialized);

        // Creating the group is synchronous and returns it, while creating a volume below runs as
        // a task.
        var (_, group) = await postAsync<VolumeGroup>("storage/groups", new CreateVolumeGroup { Name = "data-vg", Devices = ["/dev/sdd"] });
        Assert.Equal(new[] { "/dev/sdd" }, group.Result.PhysicalDisks);
        Assert.Contains((await getAsync<VolumeGroup[]>("storage/groups")).Result, g => g.Id == group.Result.Id);

        var volumes = $"storage/groups/{group.Result.Id}/volumes";
        // RAID level 0, using half the group's capacity.
        var (_, task) = await postAsync<Guid>(volumes, new CreateVolumeRequest { Name = "data-lv", RaidLevel = 0, PercentageAllocation = 50 });
        Assert.Equal(100, (await waitForTaskAsync(task.Result)).Progress);
        Assert.Contains((await getAsync<Volume[]>(volumes)).Result, v => v.Name == "data-lv");
        // The volume can be fetched by name under its group's path.
        Assert.Equal("data-lv", (await getAsync<VolumeExtended>(volumes + "/data-lv")).Result.Name);
    }

    [Fact]
    public async Task Tasks_FailureIsRecordedAndUnknownTaskIs404()
    {
        // A random group ID makes the task fail, although the request itself is accepted and
        // returns a task ID.
        var (_, task) = await postAsync<Guid>($"storage/groups/{Guid.NewGuid()}/volumes",
            new CreateVolumeRequest { Name = "orphan", RaidLevel = 0, PercentageAllocation = 50 });
        var details = await waitForTaskAsync(task.Result);

        // A failed task completes with progress 0 and its error text in the description, and it is
        // left out of the task listing.
        Assert.Equal(0, details.Progress);
        Assert.Contains("not found", details.Description);
        Assert.DoesNotContain((await getAsync<TaskSummary[]>("task")).Result, t => t.Id == task.Result);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync(Api + $"task/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task Tasks_ListingIsNotBrokenByATaskStartedMeanwhile()
    {
        // Uses the task manager directly through the node, outside the API.
        var manager = TaskMan.Create(_fixture.Node);
        await manager.StartTaskAsync(new IdleTask());
        // An enumerator stays open over the listing while a second task starts; the second
        // MoveNext passes only if starting a task leaves that listing intact.
        using var listed = (await manager.GetTasksAsync()).GetEnumerator();
        Assert.True(listed.MoveNext());

        await manager.StartTaskAsync(new IdleTask());
        listed.MoveNext();
    }

    [Fact]
    public async Task Tape_LoadsAndUnloadsThroughTheTapeService()
    {
        // Load answers Loading at once. The tape stub reaches Loaded after the one-second settle
        // time set by the fixture, well within 50 polls at 100 ms.
        Assert.Equal(ETapeFilesystemState.Loading, (await postAsync<ETapeFilesystemState>("tape/load", new { })).Response.Result);
        for (var i = 0; i < 50 && (await getAsync<ETapeFilesystemState>("tape/status")).Result != ETapeFilesystemState.Loaded; i++)
            await Task.Delay(100);
        Assert.Equal(ETapeFilesystemState.Loaded, (await getAsync<ETapeFilesystemState>("tape/status")).Result);
        Assert.Equal(ETapeFilesystemState.Unloading, (await postAsync<ETapeFilesystemState>("tape/unload", new { })).Response.Result);
    }

    [Fact]
    public async Task Cluster_RebootsAndPowersOffThroughTheNode()
    {
        Assert.True((await postAsync<object>("cluster/reboot", new { })).Response.IsSuccess);
        Assert.True((await postAsync<object>("cluster/poweroff", new { })).Response.IsSuccess);

        var power = _fixture.StandInState["power"]!.AsArray().Select(p => p!.GetValue<string>()).ToArray();
        // Only the last two entries are checked, in order, because earlier tests such as
        // finalization also record power actions.
        Assert.Equal(new[] { "reboot", "poweroff" }, power[^2..]);
    }

    [Fact]
    public async Task Services_ListsStartsAndStopsAService()
    {
        // Imports the image the service's container runs into the docker stub.
        await _fixture.ImportImagesAsync("test/echo:1");
        var service = await _fixture.Node.ServiceManager.CreateServiceAsync(new Service
        {
            Name = "test-echo",
            Type = EServiceProviderType.Container,
            Configuration = new DockerContainer { Image = "test/echo:1" }
        });
        try
        {
            var listed = await _client.GetStringAsync(Api + "service");
            Assert.Contains(service.Id.ToString(), listed);

            // A plain GET, as a link or a prefetch sends it, starts nothing.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await _client.GetAsync(Api + $"service/{service.Id}/start")).StatusCode);
            Assert.Null(_fixture.StandInState["containers"]?["test-echo"]);

            Assert.True((await postAsync<object>($"service/{service.Id}/start", new { })).Response.IsSuccess);
            // Starting records the container as running under the service's name in the stub
            // state, and stopping removes that entry.
            Assert.Equal("running", _fixture.StandInState["containers"]!["test-echo"]!["state"]!.GetValue<string>());
            Assert.True((await postAsync<object>($"service/{service.Id}/stop", new { })).Response.IsSuccess);
            Assert.Null(_fixture.StandInState["containers"]!["test-echo"]);
        }
        finally
        {
            // Deleting in finally keeps the service out of later listings even when an assert
            // fails.
            await _fixture.Node.ServiceManager.DeleteServiceAsync(service.Id);
        }
    }

    /// <summary>
    /// A task that completes at once, used only to add entries to the task list.
    /// </summary>
    private sealed class IdleTask : BackgroundTask
    {
        protected override Task runAsync() => Task.CompletedTask;
    }

    private async Task<GenericResponse<T>> getAsync<T>(string path)
    {
        // Returns the whole envelope so tests can read Result or IsSuccess; GetFromJsonAsync
        // throws on a non-success status, which is why error cases use postAsync or GetAsync.
        return (await _client.GetFromJsonAsync<GenericResponse<T>>(Api + path))!;
    }

    private async Task<(HttpStatusCode Status, GenericResponse<T> Response)> postAsync<T>(string path, object body)
    {
        using var response = await _client.PostAsJsonAsync(Api + path, body);
        // The body is read on error statuses too, since they also carry an envelope with IsSuccess
        // false, and the status is returned beside it.
        return (response.StatusCode, (await response.Content.ReadFromJsonAsync<GenericResponse<T>>())!);
    }

    private async Task<TaskDetails> waitForTaskAsync(Guid id)
    {
        // Polls every 200 ms until IsCompleted; completion also covers failure, which callers tell
        // apart by Progress.
        while (true)
        {
            var details = (await getAsync<TaskDetails>($"task/{id}")).Result;
            if (details.IsCompleted)
                return details;
            await Task.Delay(200);
        }
    }
}
