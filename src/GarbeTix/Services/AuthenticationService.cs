/*
 * Resolves the provider named in each request from the factory and lets it authenticate or
 * register the user. The resulting UserInformation is turned into a TokenInfo by the token
 * generator. An unknown provider type surfaces as the factory's ProviderNotFoundException.
 */
using CyriNor.DataObjects.Identity;
using GarbeTix.Exceptions;
using GarbeTix.IdentityProviders;

namespace GarbeTix.Services;

/// <summary>
/// Logs users in and registers them through the identity providers, answering with a signed
/// token.
/// </summary>
public class AuthenticationService : IAuthenticationService
{
    private readonly IIdProviderFactory _idProviderFactory;
    private readonly ITokenGenerator _tokenGenerator;

    public AuthenticationService(IIdProviderFactory idProviderFactory, ITokenGenerator tokenGenerator)
    {
        ArgumentNullException.ThrowIfNull(idProviderFactory);
        ArgumentNullException.ThrowIfNull(tokenGenerator);
        _idProviderFactory = idProviderFactory;
        _tokenGenerator = tokenGenerator;
    }

    public async Task<IEnumerable<EIdProvider>> GetAvailableProvidersAsync(CancellationToken cancellationToken = default)
    {
        var availableProviders = new List<EIdProvider>();
        // Providers are probed one after another, so the total wait is the sum of every
        // availability check; the result keeps the factory's order.
        foreach (var (providerType, provider) in _idProviderFactory.GetAllProviders())
        {
            if (await provider.IsAvailableAsync(cancellationToken))
                availableProviders.Add(providerType);
        }

        return availableProviders;
    }

    public async Task<TokenInfo> AuthenticateUserAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        // Rejected credentials surface as the provider's exception; a token is generated only
        // after AuthenticateAsync returns.
        var user = await _idProviderFactory.GetProvider(request.Provider).AuthenticateAsync(request, cancellationToken);
        return _tokenGenerator.GenerateToken(user);
    }

    public Task<bool> IsRegistrationAvailableAsync(EIdProvider providerType, CancellationToken cancellationToken = default)
    {
        return _idProviderFactory.GetProvider(providerType).IsRegistrationAvailableAsync(cancellationToken);
    }

    public async Task<TokenInfo> RegisterUserAsync(RegistrationRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);

        var provider = _idProviderFactory.GetProvider(request.Provider);
        // Availability is checked again here, so a closed registration fails before the provider
        // is asked to create an account, whatever an earlier call reported.
        if (!await provider.IsRegistrationAvailableAsync(cancellationToken))
            throw new AuthenticationException("Registration is not available");

        var user = await provider.RegisterAsync(request, cancellationToken);
        return _tokenGenerator.GenerateToken(user);
    }
}
