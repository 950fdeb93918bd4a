using HostDefinition.UserManagement;
using CyriNor.DataObjects.Identity;

namespace GarbeTix.Services;

/// <summary>
/// Interface for authentication service.
/// </summary>
public interface IAuthenticationService
{
    /// <summary>
    /// Asynchronously retrieves a list of available providers.
    /// </summary>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing a list of available providers.</returns>
    Task<IEnumerable<EIdProvider>> GetAvailableProvidersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously authenticates a user with a specified identity provider.
    /// </summary>
    /// <param name="request">Authentication request parameters.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing information about the received token.</returns>
    Task<TokenInfo> AuthenticateUserAsync(LoginRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously checks if registration is available for a specified identity provider.
    /// </summary>
    /// <param name="providerType">Type of identity provider.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing a boolean value indicating registration availability.</returns>
    Task<bool> IsRegistrationAvailableAsync(EIdProvider providerType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Asynchronously registers a new user.
    /// </summary>
    /// <param name="request">Registration request parameters.</param>
    /// <param name="cancellationToken">Optional cancellation token.</param>
    /// <returns>A task representing the asynchronous operation, containing information about the received token upon successful registration.</returns>
    Task<TokenInfo> RegisterUserAsync(RegistrationRequest request, CancellationToken cancellationToken = default);
}
