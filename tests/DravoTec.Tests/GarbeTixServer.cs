using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;

namespace DravoTec.Tests;

/// <summary>
/// GarbeTix from its build output on a free loopback port, with the host stand-ins of stubs/ and a
/// fresh management service stand-in (no account yet, so registration is open).
/// </summary>
public class GarbeTixServer : IDisposable
{
    private readonly List<Process> _processes = [];

    public GarbeTixServer()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries to the folder holding Eldalin.slnx; if no ancestor holds
        // it, Parent becomes null and the next check throws.
        while (!File.Exists(Path.Combine(root.FullName, "Eldalin.slnx")))
            root = root.Parent!;
        Stubs = Path.Combine(root.FullName, "stubs");
        // Takes the build configuration from the test output path, e.g. ".../bin/Debug/net10.0/"
        // trims to ".../net10.0", whose parent is named "Debug", so the server is run from the
        // same configuration's output.
        var configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/')).Parent!.Name;
        var garbeTix = Path.Combine(root.FullName, "src", "GarbeTix", "bin", configuration, "net10.0");

        var managementPort = freePort();
        Url = $"http://127.0.0.1:{freePort()}";
        var management = new ProcessStartInfo("python3", Path.Combine(Stubs, "management-service.py"));
        management.Environment["MANAGEMENT_PORT"] = managementPort.ToString();
        _processes.Add(Process.Start(management)!);

        var server = new ProcessStartInfo("dotnet", $"GarbeTix.dll --urls {Url}") { WorkingDirectory = garbeTix };
        server.Environment["PATH"] = Path.Combine(Stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        server.Environment["ELDALIN_HOST_DEVICE_ID_PATH"] = Path.Combine(Stubs, "dmi", "product_uuid");
        server.Environment["ELDALIN_SERIAL_NUMBER_PATH"] = Path.Combine(Stubs, "dmi", "product_serial");
        server.Environment["ELDALIN_DEFAULT_TEST_ADDRESS"] = "127.0.0.1";
        StubState = Directory.CreateTempSubdirectory("eldalin-stubs-").FullName;
        server.Environment["ELDALIN_STUB_STATE"] = StubState;
        server.Environment["ManagementService__BaseAddress"] = $"http://127.0.0.1:{managementPort}/";
        _processes.Add(Process.Start(server)!);

        using var client = new HttpClient();
        var watch = Stopwatch.StartNew();
        while (true)
        {
            try
            {
                // Loops until this endpoint returns a success status. Exceptions, such as
                // connection refused while the server starts, are swallowed only for the first 30
                // seconds; after that the next one leaves the constructor.
                if (client.GetAsync($"{Url}/api/v1/identity/available").Result.IsSuccessStatusCode)
                    return;
            }
            catch (Exception) when (watch.Elapsed < TimeSpan.FromSeconds(30))
            {
            }
            Thread.Sleep(200);
        }
    }

    public string Url { get; }

    /// <summary>The stubs/ folder of the work tree.</summary>
    public string Stubs { get; }

    /// <summary>The state directory of the host stand-ins this server uses.</summary>
    public string StubState { get; }

    public void Dispose()
    {
        foreach (var process in _processes)
            process.Kill(true);
    }

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port; the listener is stopped so the child
    /// process can bind that port itself.
    /// </summary>
    private static int freePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

/// <summary>
/// The same server with the account "operator"/"s3cret" registered, so registration is closed.
/// </summary>
public class RegisteredGarbeTixServer : GarbeTixServer
{
    /// <summary>
    /// The base constructor has already waited for the server, so registration runs against a ready
    /// endpoint; a non-success status throws and fails the fixture.
    /// </summary>
    public RegisteredGarbeTixServer()
    {
        using var client = new HttpClient();
        client.PostAsJsonAsync($"{Url}/api/v1/identity/register",
            new { provider = 1, username = "operator", password = "s3cret" }).Result.EnsureSuccessStatusCode();
    }
}
