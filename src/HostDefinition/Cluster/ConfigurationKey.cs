namespace HostDefinition.Cluster;

/// <summary>
/// Keys for node configuration storage; their text must stay unchanged to find stored values.
/// </summary>
public static class ConfigurationKey
{
    public const string DemilitarizedZoneEnabled = "lanmedex-unified-protection:dmz:enabled";

    public const string PingTestAddress = "eldalin-unified-protection:dmz:test-address";

    public const string EldalinOneLicenseKey = "eldalin-one.license-key";

    /// <summary>Ids of the update packages loaded onto the node, separated by commas.</summary>
    public const string InstalledUpdatePackages = "eldalin-unified-protection:update:installed-packages";
}
