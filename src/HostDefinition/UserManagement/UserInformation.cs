/*
 * User data returned by IUserManager.GetUserInfoAsync: id, username and name.
 */
namespace HostDefinition.UserManagement;

public class UserInformation
{
    public Guid Id { get; set; }

    public string Username { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;
}
