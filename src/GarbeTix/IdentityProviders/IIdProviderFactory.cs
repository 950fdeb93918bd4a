using CyriNor.DataObjects.Identity;

namespace GarbeTix.IdentityProviders;

/// <summary>
/// Defines the methods for getting an identity provider.
/// </summary>
public interface IIdProviderFactory
{
    /// <summary>
    /// Gets the specified identity provider.
    /// </summary>
    /// <param name="providerType">The type of the identity provider.</param>
    /// <returns>The identity provider of the specified type.</returns>
    IIdProvider GetProvider(EIdProvider providerType);
    
    /// <summary>
    /// Gets all available identity providers.
    /// </summary>
    /// <returns>A collection of all available identity providers.</returns>
    IEnumerable<KeyValuePair<EIdProvider, IIdProvider>> GetAllProviders();
}
