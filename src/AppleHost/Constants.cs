/*
 * Fixed filesystem paths for the persistent and temporary network configuration directories, the
 * services database and the initialization marker, plus a list of network device name prefixes.
 */
namespace AppleHost;

public static class Constants
{
    public const string NetworkConfigurationDirectoryPath = "/Library/Preferences/com.eldalin.network";
    public const string NetworkTemporaryConfigurationDirectoryPath = "/var/run/com.eldalin.network";

    public const string ServicesDatabasePath = "/Library/Application Support/com.eldalin/services.db";
    /// <summary>
    /// The mere presence of this file makes AppleNode report the Finished configuration stage.
    /// </summary>
    public const string InitializedMarkerPath = "/Library/Application Support/com.eldalin/.initialized";

    public static readonly string[] ForbiddenNetworkDeviceNamePrefixes =
    [
        "docker",
        "veth",
        "bridge",
        "utun",
        "llw",
        "awdl",
        "lo"
    ];
}
