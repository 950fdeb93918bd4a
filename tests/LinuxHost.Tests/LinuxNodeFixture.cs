using System.Diagnostics;
using HostDefinition.Cluster;
using LinuxHost;

namespace LinuxHost.Tests;

/// <summary>
/// One LinuxNode built as GarbeTix builds it, over the host stand-ins of stubs/ (put first on PATH here
/// too, so no real host command runs even without stubs/env.sh).
/// </summary>
public sealed class LinuxNodeFixture : IDisposable
{
    private readonly CancellationTokenSource _cancellation = new();

    public LinuxNodeFixture()
    {
        var stubs = Path.Combine(findRoot(), "stubs");
        Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
        Environment.SetEnvironmentVariable("ELDALIN_HOST_DEVICE_ID_PATH", Path.Combine(stubs, "dmi", "product_uuid"));
        Environment.SetEnvironmentVariable("ELDALIN_SERIAL_NUMBER_PATH", Path.Combine(stubs, "dmi", "product_serial"));
        Environment.SetEnvironmentVariable("ELDALIN_DEFAULT_TEST_ADDRESS", "127.0.0.1");
        UseFreshHost();

        Directory.CreateDirectory("/srv/eldalin");
        File.Delete("/srv/eldalin/system.db");
        File.Delete("/srv/eldalin/.initialized");
        Node = new LinuxNode(_cancellation.Token);

        // The monitor's first status evaluation ends before its first ping sets Status.
        var watch = Stopwatch.StartNew();
        while (Node.Status != EClusterNodeStatus.Online && watch.Elapsed < TimeSpan.FromSeconds(60))
            Thread.Sleep(100);
    }

    public LinuxNode Node { get; }

    public string StatePath => Path.Combine(Environment.GetEnvironmentVariable("ELDALIN_STUB_STATE")!, "state.json");

    /// <summary>
    /// Points the stand-ins at a new, untouched stand-in machine.
    /// </summary>
    public void UseFreshHost()
    {
        Environment.SetEnvironmentVariable("ELDALIN_STUB_STATE", Directory.CreateTempSubdirectory("eldalin-stubs-").FullName);
    }

    public void Dispose()
    {
        _cancellation.Cancel();
    }

    private static string findRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "Eldalin.slnx")))
            directory = directory.Parent!;

        return directory.FullName;
    }
}
