using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using HostDefinition.UserManagement;

namespace LinuxHost;

/// <summary>
/// System accounts as the name service switch (getent) sees them, checked against their shadow password hash.
/// </summary>
public class NameServiceSwitchManager : IUserManager
{
    private const string AdminGroup = "sudo";
    private static readonly object _cryptLock = new();
    private readonly LinuxNode _node;

    public NameServiceSwitchManager(LinuxNode node)
    {
        _node = node;
    }

    public async Task<bool> IsAvailableAsync()
    {
        try
        {
            var output = await _node.ExecuteAsync("which getent");
            return !string.IsNullOrWhiteSpace(output);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Checks in order that the user exists, the password matches and the user is an admin;
    /// each failure throws before identity data is read.
    /// </summary>
    public async Task<UserInformation> GetUserInfoAsync(string username, string password, string oneTimePassword)
    {
        var quotedUsername = LinuxNode.EscapeShellArgument(username);

        var account = (await _node.ExecuteAsync($"getent passwd {quotedUsername}")).Trim().Split(':');
        if (account.Length < 7)
            throw new Exception("User not found");

        var shadow = (await _node.ExecuteAsync($"getent shadow {quotedUsername}")).Trim().Split(':');
        if (shadow.Length < 2 || !passwordMatches(password, shadow[1]))
            throw new Exception("Invalid password");

        var groups = (await _node.ExecuteAsync($"id -nG {quotedUsername}")).Split(' ',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (!groups.Contains(AdminGroup))
            throw new Exception("User is not in administrative group");

        var realName = account[4].Split(',')[0].Trim();

        return new UserInformation
        {
            // Name-based, so the same username always yields the same id.
            Id = new Guid(SHA1.HashData(Encoding.UTF8.GetBytes(username)).AsSpan(0, 16)),
            Username = username,
            Name = string.IsNullOrEmpty(realName) ? username : realName
        };
    }

    /// <summary>
    /// crypt(3) hashes the password with the method and salt of the stored hash; a locked or empty hash never matches.
    /// </summary>
    private static bool passwordMatches(string password, string hash)
    {
        if (string.IsNullOrEmpty(hash) || hash.StartsWith('!') || hash.StartsWith('*'))
            return false;

        lock (_cryptLock)
            return Marshal.PtrToStringAnsi(crypt(password, hash)) == hash;
    }

    [DllImport("libcrypt.so.1", CharSet = CharSet.Ansi)]
    private static extern IntPtr crypt(string key, string setting);
}
