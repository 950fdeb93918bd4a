/*
 * Ensures a node has its license key stored and its management, agent and, when DMZ is enabled,
 * licensing containers present and enabled. runAsync requires a key set earlier through
 * SetLicenseKey, writes it to node configuration, reads the DMZ flag, then scans the node's
 * services once, flagging each expected container it finds by name. For each one not flagged it
 * calls the matching init method, which looks the service up by name, creates it only when that
 * lookup throws InvalidOperationException, and then enables it. The node status is refreshed last.
 */
using HostDefinition.Cluster;
using HostDefinition.Services;
using NLog;

namespace GarbeTix.TaskManager.Tasks;

/// <summary>
/// Makes sure the management, agent and licensing containers exist and are enabled, creating only
/// the ones that are missing.
/// </summary>
public class ServicesInitializationTask : BackgroundTask
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly IClusterNode _node;
    /// <summary>
    /// Starts empty, so a run without a prior SetLicenseKey call fails the check at the top of
    /// runAsync.
    /// </summary>
    private string _licenseKey = string.Empty;

    public ServicesInitializationTask(IClusterNode node)
    {
        ArgumentNullException.ThrowIfNull(node);

        _node = node;
        Name = "Services initialization";
    }

    protected override async Task runAsync()
    {
        // SetLicenseKey must be called before the task runs, or it fails at once without changing
        // anything.
        if (string.IsNullOrWhiteSpace(_licenseKey))
            throw new Exception("License key is not set");

        // The key is written before any service work, so it stays stored even if a later creation
        // or enable step throws.
        await _node.SetConfigurationAsync(ConfigurationKey.EldalinOneLicenseKey, _licenseKey);

        var manager = _node.ServiceManager;
        // A missing or unparsable setting counts as DMZ disabled.
        var dmzEnabled = bool.TryParse(await _node.GetConfigurationAsync(ConfigurationKey.DemilitarizedZoneEnabled),
            out var enabled) && enabled;

        var hasManagement = false;
        var hasAgent = false;
        // Starting as true skips the licensing server unless DMZ is enabled.
        var hasLicensingServer = !dmzEnabled;
        // Only container-type services are counted; a same-named service of another type leaves
        // its flag false, and the init method then decides by its own name lookup.
        await foreach (var service in manager.GetServicesAsync())
            if (service.Type == EServiceProviderType.Container)
                switch (service.Name)
                {
                    case "eldalin-management":
                        hasManagement = true;
                        continue;
                    case "eldalin-agent":
                        hasAgent = true;
                        continue;
                    case "eldalin-licensing":
                        hasLicensingServer = true;
                        break;
                }

        // Management is handled first; when DMZ is enabled its host map points at the licensing
        // container's fixed address, which that container only gets if created later in this run
        // or earlier.
        if (!hasManagement)
            await initManagementService(manager, dmzEnabled);

        if (!hasAgent)
            await initAgentService(manager);

        if (!hasLicensingServer)
            await initLicensingService(manager);

        // Runs only after every needed service has been created and enabled, so the refreshed
        // status reflects them.
        await _node.RefreshNodeStatusAsync();
    }

    private async Task initLicensingService(IServiceManager serviceManager)
    {
        Service service;
        try
        {
            service = await serviceManager.GetServiceAsync("eldalin-licensing");
        }
        catch (InvalidOperationException)
        {
            // The licensing container gets a fixed address, which management maps to a host name
            // when DMZ is enabled. The JWT signing key is random and set only at creation.
            service = await serviceManager.CreateServiceAsync(new Service
            {
                Name = "eldalin-licensing",
                Type = EServiceProviderType.Container,
                Configuration = new DockerContainer
                {
                    CustomIpAddress = "172.18.100.100",
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "ELDALIN_LICENSING_SERVER_JWT_EXPIRATION_TIME", "14" },
                        {
                            "ELDALIN_LICENSING_SERVER_JWT_SIGNING_KEY",
                            System.Security.Cryptography.RandomNumberGenerator.GetHexString(32)
                        },
                        {
                            "ELDALIN_LICENSING_SERVER_DATABASE_PATH",
                            "/app/Eldalin/licensing-service.db"
                        },
                        {
                            "ASPNETCORE_Kestrel__Certificates__Default__Path",
                            "/app/licensing-service.pfx"
                        },
                        {
                            "ASPNETCORE_URLS",
                            "https://+:443;http://+:80"
                        }
                    },
                    Image = "eldalin/licensing-service:latest",
                    VolumeMounts = new Dictionary<string, string>
                    {
                        { "/srv/eldalin/licensing-service", "/app/Eldalin" },
                        { "/srv/eldalin/.certificates/licensing-service.pfx", "/app/licensing-service.pfx" }
                    }
                }
            });
        }

        // The volume source directory is created before enabling, so the mount has a host path.
        Directory.CreateDirectory("/srv/eldalin/licensing-service");

        // Enabling runs whether the service was just created or already existed, so an existing
        // but disabled licensing container is switched on too.
        await serviceManager.EnableServiceAsync(service.Id);
    }

    /// <summary>
    /// Static because it needs no instance state; unlike the licensing method it creates no host
    /// directory before enabling.
    /// </summary>
    private static async Task initAgentService(IServiceManager serviceManager)
    {
        Service service;
        // A missing service shows up as InvalidOperationException, which triggers creation.
        try
        {
            service = await serviceManager.GetServiceAsync("eldalin-agent");
        }
        catch (InvalidOperationException)
        {
            service = await serviceManager.CreateServiceAsync(new Service
            {
                Name = "eldalin-agent",
                Type = EServiceProviderType.Container,
                Configuration = new DockerContainer
                {
                    EnvironmentVariables = new Dictionary<string, string>
                    {
                        { "ManagementServiceUrl", "http://172.17.0.1" }
                    },
                    Image = "eldalin/gitprotect-agent:latest",
                    VolumeMounts = new Dictionary<string, string>
                    {
                        { "/srv/eldalin/agent-service", "/app/Eldalin" },
                        { "/srv/eldalin/management-service", "/media/management-databases" }
                    }
                }
            });
        }

        // Reached on both the found and the created path, so the agent ends enabled either way.
        await serviceManager.EnableServiceAsync(service.Id);
    }

    /// <summary>
    /// The DMZ flag shapes only a newly created container; an existing management service is
    /// enabled as found, so changing the DMZ setting later does not update its host map.
    /// </summary>
    private static async Task initManagementService(IServiceManager serviceManager, bool dmzEnabled)
    {
        Service service;
        try
        {
            service = await serviceManager.GetServiceAsync("eldalin-management");
        }
        catch (InvalidOperationException)
        {
            // The container runs the update-ca-certificates post-run action, picking up the CA
            // certificate that the second volume mount places in the system certificate directory.
            service = await serviceManager.CreateServiceAsync(new Service
            {
                Type = EServiceProviderType.Container,
                Name = "eldalin-management",
                Configuration = new DockerContainer
                {
                    Image = "eldalin/xba-images:latest",
                    VolumeMounts = new Dictionary<string, string>
                    {
                        { "/srv/eldalin/management-service", "/app/Eldalin" },
                        { "/srv/eldalin/.certificates/ca.crt", "/usr/local/share/ca-certificates/Eldalin-Local-CA.crt" }
                    },
                    Ports = ["80:80"],
                    Hosts = dmzEnabled
                        ? new Dictionary<string, string> { { "panel.licensing.example", "172.18.100.100" } }
                        : null,
                    PostRunAction = "update-ca-certificates"
                }
            });
        }

        await serviceManager.EnableServiceAsync(service.Id);
    }

    /// <summary>
    /// Each call overwrites the stored key; runAsync reads whatever value is current when it
    /// starts.
    /// </summary>
    public void SetLicenseKey(string licenseKey)
    {
        // Rejects null, empty or whitespace keys, matching the check at the start of runAsync.
        ArgumentException.ThrowIfNullOrWhiteSpace(licenseKey);

        _licenseKey = licenseKey;
    }
}
