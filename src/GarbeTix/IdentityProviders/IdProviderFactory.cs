/*
 * Builds both providers once, in the constructor, and serves them from a dictionary. A null
 * argument or a missing setting fails construction rather than the first login. GetAllProviders
 * returns the dictionary itself.
 */
using CyriNor.DataObjects.Identity;
using GarbeTix.Exceptions;
using HostDefinition.Cluster;
using ObraTix;

namespace GarbeTix.IdentityProviders;

/// <summary>
/// Holds one provider per <see cref="EIdProvider"/>: the node's system accounts and the
/// management service's accounts, whose address comes from the ManagementService:BaseAddress
/// setting.
/// </summary>
public class IdProviderFactory : IIdProviderFactory
{
    private readonly Dictionary<EIdProvider, IIdProvider> _providers;

    public IdProviderFactory(IClusterNode node, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(node);
        ArgumentNullException.ThrowIfNull(configuration);

        var managementServiceAddress = configuration["ManagementService:BaseAddress"]
                                       ?? throw new InvalidOperationException("ManagementService:BaseAddress is not set");

        // One REST client is created here and shared by every request to the management provider.
        _providers = new Dictionary<EIdProvider, IIdProvider>
        {
            { EIdProvider.Internal, new InternalIdProvider(node.UserManager) },
            { EIdProvider.ManagementService, new ManagementServiceIdProvider(new RestAPI(new Uri(managementServiceAddress))) }
        };
    }

    public IIdProvider GetProvider(EIdProvider providerType)
    {
        // Any EIdProvider value without an entry throws ProviderNotFoundException instead of
        // returning null.
        return _providers.TryGetValue(providerType, out var provider)
            ? provider
            : throw new ProviderNotFoundException($"Identity provider {providerType} not found");
    }

    public IEnumerable<KeyValuePair<EIdProvider, IIdProvider>> GetAllProviders()
    {
        return _providers;
    }
}
