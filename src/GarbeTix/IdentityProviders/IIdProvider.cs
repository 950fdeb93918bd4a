using CyriNor.DataObjects.Identity;
using HostDefinition.UserManagement;

namespace GarbeTix.IdentityProviders;

/// <summary>
/// A source of user accounts the node can log users in against.
/// </summary>
public interface IIdProvider
{
    Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default);

    Task<bool> IsRegistrationAvailableAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Throws <see cref="Exceptions.AuthenticationException"/> when the credentials are refused.
    /// </summary>
    Task<UserInformation> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Throws <see cref="Exceptions.AuthenticationException"/> when the account cannot be created.
    /// </summary>
    Task<UserInformation> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken = default);
}
