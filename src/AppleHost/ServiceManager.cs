/*
 * Stores service definitions as one JSON array file and drives their docker containers with shell
 * commands run on the node. The service name, single-quoted, is used as the container name. Every
 * change goes through editAsync, which reloads the file, applies the change and rewrites it under
 * a one-slot semaphore; reads call loadAsync directly without taking the lock. Start, stop,
 * restart, enable, disable and delete first look the service up by id, so an unknown id throws
 * before docker is called. A missing file reads as an empty list.
 */
using System.Text.Json;
using AppleHost.Extensions;
using HostDefinition.Services;

namespace AppleHost;

/// <summary>
/// Keeps the service definitions in one JSON file and runs them as docker containers named after
/// the service. Lookups that find nothing throw InvalidOperationException.
/// </summary>
public class ServiceManager : IServiceManager
{
    private readonly AppleNode _node;
    private readonly string _path;
    /// <summary>
    /// One-slot semaphore that serializes editAsync's read-modify-write within this instance. It is
    /// released in editAsync's finally block and disposed in Dispose.
    /// </summary>
    private readonly SemaphoreSlim _lock = new(1, 1);

    public ServiceManager(AppleNode node, string path = Constants.ServicesDatabasePath)
    {
        _node = node;
        _path = path;
    }

    public async Task<Service> CreateServiceAsync(Service service, CancellationToken cancellationToken = default)
    {
        // Validation runs before the lock is taken, so an invalid service never touches the file.
        await service.ValidateAsync();
        await editAsync(services =>
        {
            // Names must be unique because the name is also the container name. The check runs
            // inside editAsync, so two creates on this instance cannot both pass it.
            if (services.Any(s => s.Name == service.Name))
                throw new InvalidOperationException($"Service '{service.Name}' already exists");
            // An empty Id is replaced on the passed object itself, so the caller and the returned
            // value both carry the new Id.
            if (service.Id == Guid.Empty) service.Id = Guid.NewGuid();
            services.Add(service);
        }, cancellationToken);
        return service;
    }

    public async Task DeleteServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // The lookup makes an unknown id throw before anything is removed. rm -f removes the
        // container whether or not it is running, and only then is the entry dropped from the
        // file.
        var service = await GetServiceAsync(id, cancellationToken);
        await docker($"rm -f {quote(service.Name)}");
        await editAsync(services => services.RemoveAll(s => s.Id == id), cancellationToken);
    }

    public async IAsyncEnumerable<Service> GetServicesAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The whole file is loaded before the first item is yielded, so edits made during
        // enumeration are not seen.
        await foreach (var service in (await loadAsync(cancellationToken)).ToEnumerableAsync(cancellationToken))
            yield return service;
    }

    public async Task<Service> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => (await loadAsync(cancellationToken)).FirstOrDefault(s => s.Id == id)
           ?? throw new InvalidOperationException($"Service '{id}' does not exist");

    public async Task<Service> GetServiceAsync(string name, CancellationToken cancellationToken = default)
        => (await loadAsync(cancellationToken)).FirstOrDefault(s => s.Name == name)
           ?? throw new InvalidOperationException($"Service '{name}' does not exist");

    public async Task<Service> UpdateServiceAsync(Service service, CancellationToken cancellationToken = default)
    {
        await service.ValidateAsync();
        await editAsync(services =>
        {
            // The entry is matched by Id, so an update may change the Name.
            var index = services.FindIndex(s => s.Id == service.Id);
            if (index < 0) throw new InvalidOperationException($"Service '{service.Id}' does not exist");
            services[index] = service;
        }, cancellationToken);
        return service;
    }

    public async Task StartServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => await docker($"start {quote((await GetServiceAsync(id, cancellationToken)).Name)}");

    public async Task StopServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => await docker($"stop {quote((await GetServiceAsync(id, cancellationToken)).Name)}");

    public async Task RestartServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => await docker($"restart {quote((await GetServiceAsync(id, cancellationToken)).Name)}");

    /// <summary>
    /// Creates and starts the container on first use; it then restarts with docker unless stopped.
    /// </summary>
    public async Task EnableServiceAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var service = await GetServiceAsync(id, cancellationToken);
        var name = quote(service.Name);
        // The doubled braces leave a literal {{.Id}} template in the command. With stderr sent to
        // /dev/null, the output is empty when no container exists. An existing container is reused
        // as it is: only its restart policy is set and it is started.
        if (!string.IsNullOrWhiteSpace(await docker($"container inspect -f '{{{{.Id}}}}' {name} 2>/dev/null")))
        {
            await docker($"update --restart unless-stopped {name}");
            await docker($"start {name}");
            return;
        }

        // Only a DockerContainer configuration can be created. Other kinds throw, but only when no
        // container exists yet.
        if (service.Configuration is not DockerContainer container)
            throw new NotSupportedException($"Service '{service.Name}' is not a container");

        // Arguments follow docker run order: options first, then the image, then the optional
        // command and its arguments.
        var args = new List<string> { "run", "-d", "--restart", "unless-stopped", "--name", name };
        if (!string.IsNullOrWhiteSpace(container.CustomIpAddress))
        {
            // The shell || creates the network only when inspect fails, so it is made once, by the
            // first service with a custom IP. --ip needs a user-defined network with a subnet,
            // which is why NetworkSubnet is passed.
            await docker($"network inspect {NetworkName} >/dev/null 2>&1 || docker network create --subnet {NetworkSubnet} {NetworkName}");
            args.AddRange(["--network", NetworkName, "--ip", quote(container.CustomIpAddress)]);
        }
        args.AddRange(container.Ports.SelectMany(p => new[] { "-p", quote(p) }));
        args.AddRange(container.Volumes.SelectMany(v => new[] { "-v", quote(v) }));
        args.AddRange(container.VolumeMounts.SelectMany(m => new[] { "-v", quote($"{m.Key}:{m.Value}") }));
        args.AddRange(container.EnvironmentVariablesFiles.SelectMany(f => new[] { "--env-file", quote(f) }));
        args.AddRange(container.EnvironmentVariables.SelectMany(e => new[] { "-e", quote($"{e.Key}={e.Value}") }));
        // Hosts may be null; the other collections are used without a null check.
        args.AddRange((container.Hosts ?? new()).SelectMany(h => new[] { "--add-host", quote($"{h.Key}:{h.Value}") }));
        args.Add(quote(container.Image));
        // Command is quoted as a single word, so a command containing spaces reaches docker as one
        // argument.
        if (!string.IsNullOrWhiteSpace(container.Command)) args.Add(quote(container.Command));
        args.AddRange(container.Arguments.Select(quote));
        await docker(string.Join(" ", args));

        // PostRunAction runs through sh -c inside the container, right after creation. It does not
        // run when an existing container is re-enabled.
        if (!string.IsNullOrWhiteSpace(container.PostRunAction))
            await docker($"exec {name} sh -c {quote(container.PostRunAction)}");
    }

    public async Task DisableServiceAsync(Guid id, CancellationToken cancellationToken = default)
        => await docker($"update --restart no {quote((await GetServiceAsync(id, cancellationToken)).Name)}");

    public async Task<bool> IsImageAvailableAsync(string containerImage, CancellationToken cancellationToken = default)
        => !string.IsNullOrWhiteSpace(await docker($"image inspect -f '{{{{.Id}}}}' {quote(containerImage)} 2>/dev/null"));

    public Task ImportDockerImageAsync(string path, CancellationToken cancellationToken)
        => docker($"load -i {quote(path)}");

    public void Dispose()
    {
        _lock.Dispose();
    }

    private const string NetworkName = "eldalin";
    private const string NetworkSubnet = "172.18.0.0/16";

    /// <summary>
    /// Every call becomes a shell command line on the node, which is why redirections and || work
    /// inside the arguments.
    /// </summary>
    private Task<string> docker(string arguments) => _node.ExecuteAsync("docker " + arguments);

    private async Task<List<Service>> loadAsync(CancellationToken cancellationToken)
    {
        // A missing file, or one holding JSON null, reads as an empty list.
        if (!File.Exists(_path)) return [];
        await using var stream = File.OpenRead(_path);
        return await JsonSerializer.DeserializeAsync<List<Service>>(stream, cancellationToken: cancellationToken) ?? [];
    }

    /// <summary>
    /// Reads, changes and writes the whole file under one lock so concurrent edits do not drop each other.
    /// </summary>
    private async Task editAsync(Action<List<Service>> change, CancellationToken cancellationToken)
    {
        // The lock is taken before reading, so load, change and write form one step. A change that
        // throws still releases the lock and leaves the file unwritten.
        await _lock.WaitAsync(cancellationToken);
        try
        {
            var services = await loadAsync(cancellationToken);
            change(services);
            // Creates the parent directory on the first write.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            await File.WriteAllTextAsync(_path,
                JsonSerializer.Serialize(services, new JsonSerializerOptions { WriteIndented = true }), cancellationToken);
        }
        finally
        {
            _lock.Release();
        }
    }

    /// <summary>
    /// Wraps the value in single quotes and turns each embedded quote into '\'' (close, escaped
    /// quote, reopen), e.g. it's becomes 'it'\''s'.
    /// </summary>
    private static string quote(string value) => "'" + value.Replace("'", "'\\''") + "'";
}
