/*
 * Authenticates local macOS accounts through the directory service command-line tools and admits
 * only members of the admin group. GetUserInfoAsync checks, in order, that the account exists,
 * that the password is accepted and that the account is an admin member. It then reads the
 * GeneratedUID and RealName to build the returned UserInformation. Each failed check throws before
 * later steps run.
 */
using AppleHost.Helpers;
using HostDefinition.UserManagement;
using NLog;

namespace AppleHost;

public class AppleUserManager : IUserManager
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private readonly AppleNode _node;

    public AppleUserManager(AppleNode node)
    {
        _node = node;
    }

    public async Task<bool> IsAvailableAsync()
    {
        try
        {
            // The tool counts as available only if the lookup exits 0 and prints a path; any
            // exception, including a non-zero exit, yields false.
            var output = await _node.ExecuteAsync("which dscl", checkExitCode: true);
            return !string.IsNullOrWhiteSpace(output);
        }
        catch
        {
            return false;
        }
    }

    private const string AdminGroup = "admin";

    public async Task<UserInformation> GetUserInfoAsync(string username, string password, string oneTimePassword)
    {
        var quotedUsername = escapeShellArgument(username);

        // Verify user exists in directory
        var userExists = await _node.ExecuteAsync($"dscl . -read /Users/{quotedUsername} RecordName 2>/dev/null");
        if (string.IsNullOrWhiteSpace(userExists))
            throw new Exception("User not found");

        // Verify password by checking if dscl can authenticate (returns success with password)
        var authOutput = await _node.ExecuteAsync($"dscl . -authonly {quotedUsername} {escapeShellArgument(password)} 2>&1");
        // Success is judged from the combined text output rather than an exit code: any output
        // containing AuthFailed or error, in any letter case, is rejected.
        if (authOutput.Contains("eDSAuthFailed", StringComparison.OrdinalIgnoreCase) ||
            authOutput.Contains("AuthFailed", StringComparison.OrdinalIgnoreCase) ||
            authOutput.Contains("error", StringComparison.OrdinalIgnoreCase))
            throw new Exception("Invalid password");

        // Check if user is in admin group using dsmemberutil
        var membershipOutput = await _node.ExecuteAsync($"dsmemberutil checkmembership -U {quotedUsername} -G {AdminGroup} 2>&1");
        // Membership is also read from text, so output lacking the phrase is treated as non-admin.
        var isAdmin = membershipOutput.Contains("is a member", StringComparison.OrdinalIgnoreCase);

        if (!isAdmin)
            throw new Exception("User is not in administrative group");

        // Get GeneratedUID (actual directory GUID)
        var uidOutput = await _node.ExecuteAsync($"dscl . -read /Users/{quotedUsername} GeneratedUID 2>/dev/null | awk '{{print $2}}'");
        // The doubled braces in the interpolated command are C# escapes, so awk receives {print
        // $2}, the second field of the GeneratedUID line.
        if (!Guid.TryParse(uidOutput.Trim(), out var userId))
        {
            _logger.Warn($"Could not parse GeneratedUID for '{username}', using deterministic fallback");
            // The fallback depends on the username alone, so the same username always maps to the
            // same id.
            userId = UUIDv5.Create(UUIDv5.Namespace, username);
        }

        // Get RealName (Full Name)
        var nameOutput = await _node.ExecuteAsync($"dscl . -read /Users/{quotedUsername} RealName 2>/dev/null | sed 's/RealName: //' | tr -d '\\n'");
        // An empty RealName makes the username serve as the display name below.
        var realName = nameOutput.Trim();

        return new UserInformation
        {
            Id = userId,
            Username = username,
            Name = string.IsNullOrEmpty(realName) ? username : realName
        };
    }

    private static string escapeShellArgument(string value)
    {
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }
}
