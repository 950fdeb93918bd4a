/*
 * Wraps SignalAPI calls as extension methods that check licence attachment, find a local worker
 * device, activate devices, and add or update storages. Device lookups pick the first device whose
 * address starts with one of a fixed set of local prefixes. AddStorageAsync first finds or creates
 * a system password holding the access-key secret, then registers the storage against that
 * password's id, so the password step must come before the storage call.
 */
using System.Text.Json;
using JetBrains.Annotations;
using NLog;
using ObraTix;
using ObraTix.DataObjects.SignalR;

namespace ManagementServiceControl;

public static class SignalApiExtensions
{
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    private static readonly string[] _localIpAddresses = { "127.0.0.1", "::1", "172.17.0.", "172.18.100." };

    public static async Task<bool> IsLicensePackageAttachedAsync(this SignalAPI signalApi, CancellationToken cancellationToken)
    {
        var package = await signalApi.GetAttachedLicencePackageFunctionAsync(cancellationToken);
        // True when any package comes back; a null result means no package is attached.
        return package is not null;
    }

    public static async Task<Guid[]> GetEldalinApplianceStoragesAsync(this SignalAPI signalApi)
    {
        var storages = await signalApi.GetManyStoragesFunctionAsync(
            new object[] { ("eq", "storageType", new[] { EBusinessStorageType.EldalinUnifiedProtection }) });

        // Returns only the storage ids, or an empty array when no storage matches the type filter.
        return storages.Select(s => s.Id).ToArray();
    }

    public static async Task<UIGetManyDevices_DeviceStructure?> GetCloudWorkerAsync(this SignalAPI signalApi)
    {
        var devices = await signalApi.GetManyDevicesFunctionAsync([]);
        // The full device list is serialized into the log on every call.
        _logger.Info($"Found {devices.Count} devices: {JsonSerializer.Serialize(devices)}");
        // Returns the first device in list order whose address matches a local prefix, or null
        // when none does.
        return devices.FirstOrDefault(dev => _localIpAddresses.Any(ip => dev.IpAddress.StartsWith(ip)));
    }

    public static async Task<UIGetManyDevices_DeviceStructure?> GetAwaitingCloudWorkerDeviceAsync(
        this SignalAPI signalApi)
    {
        var devices = await signalApi.GetDevicesWithoutLicencesFunctionAsync([]);
        _logger.Info($"Found {devices.Count} devices: {JsonSerializer.Serialize(devices)}");
        // Same local-address match, but only over devices that have no licence yet.
        return devices.FirstOrDefault(dev => _localIpAddresses.Any(ip => dev.IpAddress.StartsWith(ip)));
    }

    public static async Task<bool> ActivateDeviceAsync(
        this SignalAPI signalApi, 
        Guid deviceId, 
        Guid licenseId)
    {
        var res = await signalApi.ActivateDevicesFunctionAsync([deviceId], licenseId);
        // False both for a null response and for a response in which no device was activated.
        return res is not null && res.SuccessfullyActivated.Any();
    }

    public static async Task<bool> ActivateByLicenseKeyAsync(
        [UsedImplicitly] this SignalAPI signalApi,
        string licenseKey)
    {
        return await signalApi.AuthenticateByLicenceKeyFunctionAsync(licenseKey);
    }

    public static async Task<bool> UpdateStorageCapacityAsync(this SignalAPI signalApi, Guid id, long capacity, long usedSpace)
    {
        return await signalApi.XbaUpdateStorageCapacityFunctionAsync(id, capacity, usedSpace);
    }

    public static async Task<Guid> AddStorageAsync(
        this SignalAPI signalApi,
        Guid workerId,
        string accessKey,
        string accessKeySecret,
        string endpoint,
        string bucketName,
        long capacity,
        Guid nodeId)
    {
        var storageDescription = $"Appliance storage for Eldalin Unified Protection on {nodeId}";
        // Dashes are stripped and the first eight characters kept, e.g. "ab-cd-ef-gh-ij" gives
        // "abcdefgh"; a key with fewer than eight non-dash characters throws
        // ArgumentOutOfRangeException.
        var passwordDescription = $"Eldalin Unified Protection Storage Password for {accessKey.Replace("-", "")[..8]}";
        // Looks for an existing system password with the same name and description, so repeated
        // calls with the same key reuse one password; Guid.Empty marks that none was found.
        var accessKeySecretId = (await signalApi
                                    .GetManyPasswordsFunctionAsync([
                                        ("type", "eq", EPasswordType.Secured),
                                        ("name", "eq", "Eldalin Unified Protection Storage Password"),
                                        ("description", "eq", passwordDescription),
                                        ("isSystemPassword", "eq", true)
                                    ]
                                    ))
                                    .FirstOrDefault()?.Id
                                ?? Guid.Empty;

        if (Guid.Empty.Equals(accessKeySecretId))
        {
            // Reached only when no match exists; stores the secret as a secured system password
            // and uses the new id it returns.
            accessKeySecretId = await signalApi.AddPasswordFunctionAsync(
                "Eldalin Unified Protection Storage Password",
                EPasswordType.Secured,
                accessKeySecret,
                true,
                passwordDescription
            );
        }

        // The storage refers to the secret by password id rather than by value; the new storage id
        // is returned.
        return await signalApi.XbaAddStorageFunctionAsync(
            "Eldalin Unified Protection Storage",
            EBusinessStorageType.EldalinUnifiedProtection,
            endpoint,
            bucketName,
            accessKey,
            accessKeySecretId,
            workerId,
            capacity,
            storageDescription
        );
    }

    public static async Task UpdateStorageAddresses(this SignalAPI signalApi, Guid storageId, IEnumerable<string> ipAddresses)
    {
        await signalApi.XbaUpdateStorageEndpointsFunctionAsync(storageId, ipAddresses);
    }
}
