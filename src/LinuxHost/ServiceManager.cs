/*
 * Keeps docker services as rows of the node's database and runs each one through a systemd unit on
 * the node. Create and update validate the service, store its configuration as JSON, then write
 * the unit file and reload systemd. Start, stop, restart and enable work by unit name through
 * systemctl; start and restart then run an optional command inside the container. Delete disables
 * and stops the unit, removes its file and the container, and only then deletes the row. Every
 * call opens its own context, applying migrations first, so no state is shared between calls apart
 * from the database and the unit files.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using HostDefinition.Services;
using LinuxHost.Entities;
using LinuxHost.Extensions;
using LinuxHost.Services;
using Microsoft.EntityFrameworkCore;
using IServiceProvider = HostDefinition.Services.IServiceProvider;

namespace LinuxHost;

/// <summary>
/// Services are rows of the node database; each docker container runs under a systemd unit named after the service.
/// </summary>
public class ServiceManager : IServiceManager
{
    /// <summary>
    /// Used both when the network is created and when a container joins it, so the two always
    /// match.
    /// </summary>
    private const string ContainerNetworkName = "eldalin";
    private const string ContainerNetworkSubnet = "172.18.0.0/16";
    /// <summary>
    /// Supplies command execution, database options and binary lookup for every operation here.
    /// </summary>
    private readonly LinuxNode _node;

    public ServiceManager(LinuxNode node)
    {
        _node = node;
    }

    public async Task<Service> CreateServiceAsync(Service service, CancellationToken cancellationToken = default)
    {
        // Validation runs before anything is written, so an invalid service leaves neither a row
        // nor a unit behind.
        await service.ValidateAsync();
        // Callers may leave the Id unset and get a fresh one back; an Id they set is kept as it
        // is.
        if (service.Id == Guid.Empty)
            service.Id = Guid.NewGuid();

        await using var db = await openAsync(cancellationToken);
        // The configuration is stored as JSON in Data, and toService reads it back from there.
        await db.Services.AddAsync(new ServiceEntity
        {
            Id = service.Id,
            Name = service.Name,
            Type = service.Type,
            Data = JsonSerializer.Serialize(service.Configuration)
        }, cancellationToken);
        // The row is saved before the unit is written, so if writing the unit throws, the row
        // stays without a unit file.
        await db.SaveChangesAsync(cancellationToken);

        await writeUnitAsync(service, cancellationToken);

        return service;
    }

    public async Task DeleteServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // Throws InvalidOperationException for an unknown id before anything is touched.
        var service = await GetServiceAsync(id, cancellationToken);

        // disable --now stops the unit and removes it from boot in one call. It runs while the
        // unit file still exists, so systemd still knows the unit.
        await _node.ExecuteAsync("systemctl", $"disable --now {unitName(service)}", cancellationToken);
        File.Delete(Path.Combine(Constants.SystemdUnitDirectoryPath, unitName(service)));
        // Reloading after the file is gone makes systemd forget the unit.
        await _node.ExecuteAsync("systemctl", "daemon-reload", cancellationToken);
        // rm -f also removes a container that is still present, whatever its state.
        await _node.ExecuteAsync("docker", $"rm -f {LinuxNode.EscapeShellArgument(service.Name)}", cancellationToken);

        await using var db = await openAsync(cancellationToken);
        // Deletes in the database without loading the entity; removing no rows is not an error.
        await db.Services.Where(s => s.Id == id).ExecuteDeleteAsync(cancellationToken);
    }

    /// <summary>
    /// Streams rows lazily. The context stays open until enumeration finishes or the enumerator is
    /// disposed.
    /// </summary>
    public async IAsyncEnumerable<Service> GetServicesAsync(
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await using var db = await openAsync(cancellationToken);

        // AsNoTracking suffices because the rows are only mapped, never saved back.
        await foreach (var entity in db.Services.AsNoTracking().AsAsyncEnumerable().WithCancellation(cancellationToken))
            yield return toService(entity);
    }

    /// <summary>
    /// Throws InvalidOperationException when no service has this id.
    /// </summary>
    public async Task<Service> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        await using var db = await openAsync(cancellationToken);

        // FirstAsync is what throws when no row matches.
        return toService(await db.Services.AsNoTracking().FirstAsync(s => s.Id == id, cancellationToken));
    }

    /// <summary>
    /// Throws InvalidOperationException when no service has this name.
    /// </summary>
    public async Task<Service> GetServiceAsync(string name, CancellationToken cancellationToken = default)
    {
        await using var db = await openAsync(cancellationToken);

        // Names are compared exactly, and the first matching row is returned.
        return toService(await db.Services.AsNoTracking().FirstAsync(s => s.Name == name, cancellationToken));
    }

    public async Task<Service> UpdateServiceAsync(Service service, CancellationToken cancellationToken = default)
    {
        await service.ValidateAsync();

        await using var db = await openAsync(cancellationToken);
        // Loaded with tracking so that SaveChangesAsync writes the changed columns. IsEnabled is
        // not changed here.
        var entity = await db.Services.FirstAsync(s => s.Id == service.Id, cancellationToken);
        entity.Name = service.Name;
        entity.Type = service.Type;
        entity.Data = JsonSerializer.Serialize(service.Configuration);
        await db.SaveChangesAsync(cancellationToken);

        // The unit is rewritten and systemd reloaded, but a running container keeps its old
        // settings until it is restarted.
        await writeUnitAsync(service, cancellationToken);

        return service;
    }

    public async Task StartServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var service = await GetServiceAsync(id, cancellationToken);

        await _node.ExecuteAsync("systemctl", $"start {unitName(service)}", cancellationToken);
        // Runs only for a DockerContainer with a non-empty PostRunAction; otherwise nothing
        // happens.
        await runPostRunActionAsync(service, cancellationToken);
    }

    public async Task StopServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var service = await GetServiceAsync(id, cancellationToken);

        // Unlike start and restart, no post-run action follows a stop.
        await _node.ExecuteAsync("systemctl", $"stop {unitName(service)}", cancellationToken);
    }

    public async Task RestartServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var service = await GetServiceAsync(id, cancellationToken);

        await _node.ExecuteAsync("systemctl", $"restart {unitName(service)}", cancellationToken);
        await runPostRunActionAsync(service, cancellationToken);
    }

    /// <summary>
    /// Enabled services start at boot; enabling does not start the service now.
    /// </summary>
    public Task EnableServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => setEnabledAsync(id, true, cancellationToken);

    public Task DisableServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => setEnabledAsync(id, false, cancellationToken);

    public async Task<bool> IsImageAvailableAsync(string containerImage, CancellationToken cancellationToken = default)
    {
        // docker images -q prints only image IDs, so output that is empty or whitespace means the
        // image is not present locally.
        var output = await _node.ExecuteAsync("docker", $"images -q {LinuxNode.EscapeShellArgument(containerImage)}", cancellationToken);

        return !string.IsNullOrWhiteSpace(output);
    }

    public async Task ImportDockerImageAsync(string path, CancellationToken cancellationToken)
    {
        await _node.ExecuteAsync("docker", $"load -i {LinuxNode.EscapeShellArgument(path)}", cancellationToken);
    }

    /// <summary>
    /// Nothing to release, because each call disposes the context it opened.
    /// </summary>
    public void Dispose()
    {
        // noop
    }

    /// <summary>
    /// Migrations run on every open, so each query sees the current schema. The caller owns and
    /// disposes the returned context.
    /// </summary>
    private async Task<SystemDbContext> openAsync(CancellationToken cancellationToken)
    {
        var db = new SystemDbContext(_node.DbContextOptions);
        await db.Database.MigrateAsync(cancellationToken);

        return db;
    }

    private async Task setEnabledAsync(Guid id, bool enabled, CancellationToken cancellationToken)
    {
        await using var db = await openAsync(cancellationToken);
        var entity = await db.Services.FirstAsync(s => s.Id == id, cancellationToken);

        // Builds the same "<name>.service" as unitName, but from the stored row. If this call
        // throws, the flag below is not saved.
        await _node.ExecuteAsync("systemctl", $"{(enabled ? "enable" : "disable")} {entity.Name}.service", cancellationToken);

        // Records the state in the database as well as in systemd.
        entity.IsEnabled = enabled;
        await db.SaveChangesAsync(cancellationToken);
    }

    private async Task runPostRunActionAsync(Service service, CancellationToken cancellationToken)
    {
        // The property pattern needs a DockerContainer whose PostRunAction is not null and at
        // least one character long. The action follows the container name, so its words become the
        // command run by docker exec.
        if (service.Configuration is DockerContainer { PostRunAction: { Length: > 0 } action })
            await _node.ExecuteAsync("docker", $"exec {LinuxNode.EscapeShellArgument(service.Name)} {action}", cancellationToken);
    }

    /// <summary>
    /// The unit runs the container in the foreground (docker run --rm) and stops it by name.
    /// </summary>
    private async Task writeUnitAsync(Service service, CancellationToken cancellationToken)
    {
        // A configuration that is not a DockerContainer makes this cast throw before any file is
        // written.
        var container = (DockerContainer)service.Configuration;
        // ExecStart and ExecStop below start with this path as the node reports it.
        var docker = await _node.GetBinaryPathAsync("docker");
        // --name ties the container to the service name, which ExecStop, docker exec and docker rm
        // rely on.
        var arguments = new List<string> { "run", "--rm", "--name", service.Name };

        foreach (var port in container.Ports)
            arguments.AddRange(["-p", port]);
        foreach (var volume in container.Volumes)
            arguments.AddRange(["-v", volume]);
        // Each pair becomes one -v option; for example ("/data", "/var/lib/app") gives -v
        // /data:/var/lib/app.
        foreach (var (source, target) in container.VolumeMounts)
            arguments.AddRange(["-v", $"{source}:{target}"]);
        foreach (var file in container.EnvironmentVariablesFiles)
            arguments.AddRange(["--env-file", file]);
        foreach (var (name, value) in container.EnvironmentVariables)
            arguments.AddRange(["-e", $"{name}={value}"]);
        // Hosts may be null, and is then treated as empty.
        foreach (var (host, address) in container.Hosts ?? [])
            arguments.AddRange(["--add-host", $"{host}:{address}"]);

        if (!string.IsNullOrWhiteSpace(container.CustomIpAddress))
        {
            await _node.ExecuteAsync("docker",
                $"network create --subnet {ContainerNetworkSubnet} {ContainerNetworkName}", cancellationToken);
            arguments.AddRange(["--network", ContainerNetworkName, "--ip", container.CustomIpAddress]);
        }

        // Options must come before the image; everything after it goes to the container, the
        // command first and then its arguments.
        arguments.Add(container.Image);
        if (!string.IsNullOrWhiteSpace(container.Command))
            arguments.Add(container.Command);
        arguments.AddRange(container.Arguments);

        // Requires and After tie the unit to docker.service: it starts after docker and is stopped
        // with it. WantedBy multi-user.target is what enable hooks into for boot.
        var unit = new SystemdUnitFile
        {
            Unit = new SystemdUnit
            {
                Description = string.IsNullOrWhiteSpace(container.Description) ? service.Name : container.Description,
                After = ["docker.service"],
                Requires = ["docker.service"]
            },
            Service = new SystemdService
            {
                ExecStart = $"{docker} {string.Join(' ', arguments.Select(escapeUnitArgument))}",
                ExecStop = $"{docker} stop {escapeUnitArgument(service.Name)}"
            },
            Install = new SystemdInstall { WantedBy = ["multi-user.target"] }
        };

        // Written under the same name that the systemctl calls use, then reloaded so systemd picks
        // up a new or changed file.
        await File.WriteAllTextAsync(Path.Combine(Constants.SystemdUnitDirectoryPath, unitName(service)), unit.ToIni(),
            cancellationToken);
        await _node.ExecuteAsync("systemctl", "daemon-reload", cancellationToken);
    }

    /// <summary>
    /// Reverses the JSON storage of CreateServiceAsync and UpdateServiceAsync.
    /// </summary>
    private static Service toService(ServiceEntity entity) => new()
    {
        Id = entity.Id,
        Name = entity.Name,
        Type = entity.Type,
        Configuration = JsonSerializer.Deserialize<IServiceProvider>(entity.Data)!
    };

    /// <summary>
    /// For example, a service named "storage" gives "storage.service".
    /// </summary>
    private static string unitName(Service service) => $"{service.Name}.service";

    /// <summary>
    /// Quotes one word of a unit's command line; % and $ are doubled so systemd leaves them as they are.
    /// </summary>
    private static string escapeUnitArgument(string value)
        => "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("%", "%%").Replace("$", "$$") + "\"";
}
