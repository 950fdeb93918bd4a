using CyriNor.DataObjects.Identity;
using GarbeTix.Exceptions;
using HostDefinition.UserManagement;

namespace GarbeTix.IdentityProviders;

/// <summary>
/// The node's own system accounts, checked through its user manager. Accounts are not created
/// here, so registration is never available.
/// </summary>
public class InternalIdProvider : IIdProvider
{
    private readonly IUserManager _userManager;

    public InternalIdProvider(IUserManager userManager)
    {
        ArgumentNullException.ThrowIfNull(userManager);
        _userManager = userManager;
    }

    public Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        return _userManager.IsAvailableAsync();
    }

    public Task<bool> IsRegistrationAvailableAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }

    public async Task<UserInformation> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        try
        {
            return await _userManager.GetUserInfoAsync(request.Username, request.Password, string.Empty);
        }
        catch (Exception exception)
        {
            // The user manager reports an unknown user or a wrong password as a plain exception.
            throw new AuthenticationException(exception.Message, exception);
        }
    }

    public Task<UserInformation> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken = default)
    {
        throw new AuthenticationException("Registration is not available for system accounts");
    }
}
