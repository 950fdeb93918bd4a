using CyriNor.DataObjects.Identity;
using CyriNor.Helpers;
using HostDefinition.UserManagement;
using JsonWebTokens;

namespace GarbeTix.Services;

/// <summary>
/// Signs a JSON web token carrying the user's id, username and name under the claim names the
/// client reads.
/// </summary>
public class TokenGenerator : ITokenGenerator
{
    private readonly IAuthorizationOptions _authorizationOptions;

    public TokenGenerator(IAuthorizationOptions authorizationOptions)
    {
        ArgumentNullException.ThrowIfNull(authorizationOptions);
        _authorizationOptions = authorizationOptions;
    }

    public TokenInfo GenerateToken(UserInformation user)
    {
        ArgumentNullException.ThrowIfNull(user);

        var payload = new JwtPayload
        {
            { Constants.ClaimUserId, user.Id.ToString() },
            { Constants.ClaimUsername, user.Username },
            { Constants.ClaimName, user.Name }
        };

        var accessToken = JwtSecurity.SignToken(new JwtHeader(), payload, _authorizationOptions);

        return new TokenInfo
        {
            AccessToken = accessToken
        };
    }
}
