using HostDefinition.UserManagement;
using CyriNor.DataObjects.Identity;

namespace GarbeTix.Services;

/// <summary>
/// Interface for generating tokens.
/// </summary>
public interface ITokenGenerator
{
    /// <summary>
    /// Generates a token for the specified user information.
    /// </summary>
    /// <param name="user">User information for which the token needs to be generated.</param>
    /// <returns>Information about the generated token.</returns>
    TokenInfo GenerateToken(UserInformation user);
}
