/*
 * Adapts the RestAPI client to IIdProvider. The availability and registration checks pass straight
 * through. Login and account creation return a UserInformation built from the returned user id and
 * the submitted username.
 */
using CyriNor.DataObjects.Identity;
using GarbeTix.Exceptions;
using HostDefinition.UserManagement;
using ObraTix;

namespace GarbeTix.IdentityProviders;

/// <summary>
/// The accounts of the management service, reached through its REST API.
/// </summary>
public class ManagementServiceIdProvider : IIdProvider
{
    private readonly RestAPI _restApi;

    public ManagementServiceIdProvider(RestAPI restApi)
    {
        ArgumentNullException.ThrowIfNull(restApi);
        _restApi = restApi;
    }

    public async Task<bool> IsAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // An HTTP failure counts as unavailable rather than an error, so listing providers
            // still works when the service is down. Other exceptions propagate.
            return await _restApi.IsReadyAsync(cancellationToken);
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    public async Task<bool> IsRegistrationAvailableAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            return await _restApi.ShouldRegisterAsync(cancellationToken);
        }
        catch (Exception exception)
        {
            // Any failure, not only an HTTP one, becomes an AuthenticationException with the
            // original kept as the inner exception.
            throw new AuthenticationException(exception.Message, exception);
        }
    }

    public async Task<UserInformation> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken = default)
    {
        // A null result means the credentials were rejected.
        var result = await _restApi.LoginAsync(request.Username, request.Password)
                     ?? throw new AuthenticationException("Invalid username or password");

        return toUserInformation(result.userId, request.Username);
    }

    public async Task<UserInformation> RegisterAsync(RegistrationRequest request, CancellationToken cancellationToken = default)
    {
        var result = await _restApi.CreateAccountAsync(request.Username, request.Password)
                     ?? throw new AuthenticationException("Unable to create account");

        return toUserInformation(result.userId, request.Username);
    }

    private static UserInformation toUserInformation(Guid userId, string username)
    {
        // Name is set to the username as well.
        return new UserInformation
        {
            Id = userId,
            Username = username,
            Name = username
        };
    }
}
