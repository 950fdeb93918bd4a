/*
 * Holds configuration key names; LicenseKey names the stored license key setting.
 */
namespace CyriNor.DataObjects.System;

public static class ConfigurationKey
{
    public const string LicenseKey = "eldalin-one.license-key";
}
