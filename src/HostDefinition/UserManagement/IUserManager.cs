/*
 * Checks availability and fetches user info from username, password and one-time password.
 */
namespace HostDefinition.UserManagement;

public interface IUserManager
{
    Task<bool> IsAvailableAsync();

    Task<UserInformation> GetUserInfoAsync(string username, string password, string oneTimePassword);
}
