/*
 * Boots the web app in-process against stub host tools. The constructor puts stubs/bin first on
 * PATH, points the device-ID, serial and stub-state variables at stub files, and clears the node
 * database and initialized marker. It then launches the Python tape and management stubs and the
 * S3 starter, and blocks until their ports accept connections. ConfigureWebHost passes the
 * management stub's port to the app, so the constructor must run before the host is built. Tests
 * read the stubs' state.json through StandInState and supply docker image archives either directly
 * through the node or packed into update packages on an inserted medium. Dispose kills the stubs
 * and removes the marker.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using HostDefinition.Cluster;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using UpdateLibrary;
using Xunit;

namespace GarbeTix.Tests;

/// <summary>
/// GarbeTix's own Program with its LinuxNode, over the host stand-ins of stubs/ on a fresh stand-in
/// machine and node database, with the tape service (127.0.0.1:8080), management service and S3
/// stand-ins started.
/// </summary>
public sealed class GarbeTixFixture : WebApplicationFactory<Program>
{
    /// <summary>
    /// Holds the long-running Python stubs that Dispose kills; the S3 starter is not kept here
    /// because the constructor waits for it to exit.
    /// </summary>
    private readonly List<Process> _standIns = [];
    private readonly int _managementPort;
    private readonly string _stubs;

    public GarbeTixFixture()
    {
        // Found by walking up from the build output to the directory holding the solution file.
        var stubs = _stubs = Path.Combine(findRoot(), "stubs");
        // Prepending makes the stub executables shadow same-named system tools for this process
        // and every child it starts, since children inherit the environment.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("ELDALIN_HOST_DEVICE_ID_PATH", Path.Combine(stubs, "dmi", "product_uuid"));
        Environment.SetEnvironmentVariable("ELDALIN_SERIAL_NUMBER_PATH", Path.Combine(stubs, "dmi", "product_serial"));
        Environment.SetEnvironmentVariable("ELDALIN_DEFAULT_TEST_ADDRESS", "127.0.0.1");
        // Each fixture gets a new temporary directory for the stubs' shared state.json, which
        // StandInState reads.
        Environment.SetEnvironmentVariable("ELDALIN_STUB_STATE", Directory.CreateTempSubdirectory("eldalin-stubs-").FullName);
        // The directory is created if absent so the deletes below and the node's database have a
        // place to work.
        Directory.CreateDirectory("/srv/eldalin");
        // Removing the database, its WAL and shared-memory files and the marker makes the node
        // start unconfigured, which the setup test relies on when it expects status Empty.
        foreach (var file in new[] { "system.db", "system.db-wal", "system.db-shm", ".initialized" })
            File.Delete(Path.Combine("/srv/eldalin", file));

        // Binding port 0 lets the OS pick a free port; the listener is stopped at once so the
        // management stub can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _managementPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The tape stub is later waited on at port 8080; its settle time is shortened to one
        // second so load and unload states change quickly.
        startStandIn(Path.Combine(stubs, "tape-service.py"), ("TAPE_SETTLE_SECONDS", "1"));
        startStandIn(Path.Combine(stubs, "management-service.py"), ("MANAGEMENT_PORT", _managementPort.ToString()));
        // Unlike the Python stubs, this starter runs to completion before the constructor goes on.
        Process.Start(Path.Combine(stubs, "start-s3")).WaitForExit();
        // Blocks until both stubs accept TCP connections, so the first request finds them up.
        waitForPort(8080);
        waitForPort(_managementPort);
    }

    /// <summary>
    /// Resolved from the host's services, so the first access builds and starts the app.
    /// </summary>
    public IClusterNode Node => Services.GetRequiredService<IClusterNode>();

    /// <summary>
    /// Read anew on every access so each call sees the stubs' latest write; it follows
    /// ELDALIN_STUB_STATE as currently set, which the setup test temporarily changes.
    /// </summary>
    public JsonNode StandInState =>
        JsonNode.Parse(File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("ELDALIN_STUB_STATE")!, "state.json")))!;

    /// <summary>
    /// Puts images with these tags into the stand-in docker through the node, as an update package
    /// would.
    /// </summary>
    public async Task ImportImagesAsync(params string[] tags)
    {
        // Goes straight to the node's service manager, bypassing both the HTTP API and the
        // update-medium path.
        await Node.ServiceManager.ImportDockerImageAsync(await writeImageArchiveAsync(tags), CancellationToken.None);
    }

    /// <summary>
    /// An update package (003's format) holding one docker image archive with these tags.
    /// </summary>
    public async Task<string> PackImagesAsync(params string[] tags)
    {
        var archive = await writeImageArchiveAsync(tags);
        // The package sits beside the archive under the same name with a .package extension, for
        // example /tmp/<guid>.tar becomes /tmp/<guid>.package.
        var path = Path.ChangeExtension(archive, ".package");
        await using var output = File.Create(path);
        // One element typed as a docker image; its Size is read from the archive file after it has
        // been written.
        await UpdateManager.Pack(output, [new UpdateElement
        {
            Type = EElementType.DockerImage, Name = "images.tar", Path = archive, Size = new FileInfo(archive).Length
        }]);

        return path;
    }

    /// <summary>
    /// Puts an update medium holding these files into the stand-in machine (stubs/insert-medium); gives its device.
    /// </summary>
    public string InsertMedium(params string[] files)
    {
        // The insert-medium stub prints the medium's device on stdout; ReadToEnd waits for it to
        // finish and Trim drops the trailing newline.
        using var process = Process.Start(new ProcessStartInfo(Path.Combine(_stubs, "insert-medium"), files) { RedirectStandardOutput = true })!;
        return process.StandardOutput.ReadToEnd().Trim();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Points the app at the management stub on the port chosen in the constructor.
        builder.UseSetting("ManagementService:BaseAddress", $"http://127.0.0.1:{_managementPort}/");
    }

    protected override void Dispose(bool disposing)
    {
        // Kill(true) also ends the child processes of each stub.
        foreach (var process in _standIns)
            process.Kill(true);
        // Removes the marker that finalization writes; the constructor clears the database on the
        // next start.
        File.Delete("/srv/eldalin/.initialized");
        base.Dispose(disposing);
    }

    private static async Task<string> writeImageArchiveAsync(string[] tags)
    {
        // A GUID file name keeps concurrent calls from overwriting each other's archives.
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tar");
        // await using disposes the writer when the method ends, which completes the archive before
        // callers open the file.
        await using var tar = new TarWriter(File.Create(path));
        // Serializes to the manifest.json shape of a docker save archive: one image with a random
        // config file name and the given RepoTags; no config file or layers are written.
        var manifest = new[] { new { Config = Guid.NewGuid().ToString("N") + ".json", RepoTags = tags } };
        await tar.WriteEntryAsync(new PaxTarEntry(TarEntryType.RegularFile, "manifest.json")
        {
            DataStream = new MemoryStream(JsonSerializer.SerializeToUtf8Bytes(manifest))
        });

        return path;
    }

    private void startStandIn(string script, (string Name, string Value) setting)
    {
        // python3 is looked up on PATH, which already includes the prepended stubs/bin.
        var startInfo = new ProcessStartInfo("python3", script);
        // Only this one variable is added; everything set in the constructor reaches the stub
        // through the inherited environment.
        startInfo.Environment[setting.Name] = setting.Value;
        _standIns.Add(Process.Start(startInfo)!);
    }

    private static void waitForPort(int port)
    {
        var watch = Stopwatch.StartNew();
        // Retries every 100 ms; once 10 seconds have passed the filter stops matching and the
        // SocketException reaches the caller, failing fixture creation.
        while (true)
        {
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }
        }
    }

    private static string findRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        // Climbs parent directories until one holds the solution file; if none does, Parent
        // becomes null at the filesystem root and the next loop check throws.
        while (!File.Exists(Path.Combine(directory.FullName, "Eldalin.slnx")))
            directory = directory.Parent!;

        return directory.FullName;
    }
}

/// <summary>
/// xUnit collection that gives every class marked [Collection("GarbeTix")] one shared fixture, so
/// they use one host and one set of stubs and never run in parallel with each other.
/// </summary>
[CollectionDefinition("GarbeTix")]
public class GarbeTixCollection : ICollectionFixture<GarbeTixFixture>
{
}
