/*
 * Polls the node every 5 s for hot-plug disks and loads each new one once. The loop starts in the
 * constructor on the node's cancellation token. A medium is remembered by path and serial only
 * after it has loaded without an exception; a failure is logged, and the medium is tried again on
 * the next poll. Installed package IDs live in node configuration as a comma-separated list, which
 * is read for each medium and written after each package.
 */
using HostDefinition.Cluster;
using LinuxHost.LvmDiskObjects;
using NLog;
using UpdateLibrary;

namespace LinuxHost;

/// <summary>
/// Loads update packages onto the node: an inserted update medium (a hot-removable disk) is mounted
/// read-only, each package at its top level that is not installed yet is unpacked, its docker images
/// are imported and the package is recorded as installed.
/// </summary>
public class UpdateLoader
{
    private const string MountPoint = "/mnt/update";
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly LinuxNode _node;
    private readonly Task _monitor;
    /// <summary>
    /// Holds keys of loaded media that are still inserted; only the monitor loop uses it.
    /// </summary>
    private readonly HashSet<string> _loadedMedia = [];

    public UpdateLoader(LinuxNode node)
    {
        _node = node;
        // If the node's token is already cancelled, Task.Run never starts the loop.
        _monitor = Task.Run(monitor, node.CancellationToken);
    }

    /// <summary>
    /// Each medium is loaded once while it stays inserted.
    /// </summary>
    private async Task monitor()
    {
        while (!_node.CancellationToken.IsCancellationRequested)
        {
            try
            {
                // Only these columns are requested, so other BlockDevice fields keep their
                // defaults; children come nested under their disks.
                var devices = await _node.ExecuteAsync<BlockDeviceList>("lsblk", "-J -o PATH,TYPE,SERIAL,HOTPLUG,FSTYPE",
                    _node.CancellationToken);
                // A null result counts as no media.
                var media = devices?.BlockDevices.Where(d => d is { Type: "disk", HotPlug: true }).ToList() ?? [];
                // Drops keys of media that are gone, so the same medium is loaded again once it is
                // reinserted.
                _loadedMedia.IntersectWith(media.Select(mediumKey));

                foreach (var medium in media.Where(m => !_loadedMedia.Contains(mediumKey(m))))
                {
                    // The disk itself is checked before its partitions. For example, a disk with
                    // no file system whose partition has one gives that partition's path.
                    var fileSystem = (medium.Children ?? []).Prepend(medium).FirstOrDefault(d => d.FileSystemType is not null);
                    // A medium without a file system is not remembered, so it is checked again on
                    // every poll.
                    if (fileSystem is null)
                        continue;

                    await loadMediumAsync(fileSystem.Path);
                    // Reached only when loading did not throw; otherwise the medium is retried
                    // after the next wait.
                    _loadedMedia.Add(mediumKey(medium));
                    await _node.RefreshNodeStatusAsync();
                }
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Unable to load update medium");
            }

            // Returns early when the token is cancelled, so the loop ends without waiting the full
            // 5 s.
            _node.CancellationToken.WaitHandle.WaitOne(5_000);
        }
    }

    /// <summary>
    /// A medium swapped for another between two polls takes the same path, so its serial number tells them apart.
    /// </summary>
    private static string mediumKey(BlockDevice medium) => $"{medium.Path} {medium.Serial}";

    private async Task loadMediumAsync(string device)
    {
        Directory.CreateDirectory(MountPoint);
        // The medium is mounted read-only, so nothing on it is changed.
        await _node.ExecuteAsync("mount", $"-o ro {LinuxNode.EscapeShellArgument(device)} {MountPoint}", _node.CancellationToken);
        try
        {
            // "a,b" gives two Guids, and an empty value gives an empty list. An entry that is not
            // a Guid throws, and the medium is then retried.
            var installed = (await _node.GetConfigurationAsync(ConfigurationKey.InstalledUpdatePackages))
                .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            // Only files at the top level are read; subdirectories are not searched.
            foreach (var file in Directory.GetFiles(MountPoint))
                await loadPackageAsync(file, installed);
        }
        finally
        {
            // Unmounts even when a package throws, so the next attempt can mount again.
            await _node.ExecuteAsync("umount", MountPoint, _node.CancellationToken);
        }
    }

    private async Task loadPackageAsync(string file, List<Guid> installed)
    {
        IEnumerable<UpdateElement> elements;
        Guid packageId;
        try
        {
            // The file is closed as soon as unpacking ends; the elements are read later from their
            // own paths.
            await using var input = File.OpenRead(file);
            (elements, packageId) = await UpdateManager.Unpack(input, installed.ToArray(), _node.CancellationToken);
        }
        catch (Exception exception) when (exception is UnpackException or EndOfStreamException)
        {
            _logger.Info($"{file} is no update package: {exception.Message}");
            return;
        }

        // A package that is already installed is skipped without importing anything.
        if (installed.Contains(packageId))
            return;

        try
        {
            foreach (var element in elements)
            {
                // Only docker images are imported; any other element is logged and skipped.
                if (element.Type == EElementType.DockerImage)
                    await _node.ServiceManager.ImportDockerImageAsync(element.Path, _node.CancellationToken);
                else
                    _logger.Warn($"Update element {element.Name} of type {element.Type} left as it is");
            }
        }
        finally
        {
            // Unpacked files are deleted even when an import throws.
            foreach (var element in elements)
                File.Delete(element.Path);
        }

        // The shared list grows first, so later packages on the same medium are passed this ID. It
        // is saved after every package, not once per medium.
        installed.Add(packageId);
        await _node.SetConfigurationAsync(ConfigurationKey.InstalledUpdatePackages, string.Join(',', installed));
        _logger.Info($"Update package {packageId} installed from {file}");
    }
}
