/*
 * Describes the JSON shapes for device activation results and for device listings.
 * UIActivateDevicesResult splits an activation into a map from device id to
 * UISuccessfullyActivatedDevice and a list of failed ids. UIGetManyDevices_DeviceStructure carries
 * one device's identity, connection flags, backup dates, version and licence data. Neither
 * collection on UIActivateDevicesResult has an initializer, so either one is null when its key is
 * absent.
 */
using System.Text.Json.Serialization;
using GallaVio.Licences.Struct;
using GallaVio.Licences.Enum;
using GallaVio.Shared;
using ObraTix.Device;
using ObraTix.Licence;

namespace ObraTix.DataObjects.SignalR
{

    /// <summary>
    /// Represents activate devices operation result.
    /// </summary>
    public class UIActivateDevicesResult
    {
        /// <summary>
        /// The dictionary is keyed by Guid, which System.Text.Json reads from and writes to the
        /// JSON object's string property names.
        /// </summary>
        [JsonPropertyName("successfullyActivated")]
        public Dictionary<Guid, UISuccessfullyActivatedDevice> SuccessfullyActivated { get; set; }

        [JsonPropertyName("failureIds")]
        public List<Guid> FailureIds { get; set; }
    }

    /// <summary>
    /// Represents a successfully activated device.
    /// </summary>
    public class UISuccessfullyActivatedDevice
    {
        [JsonPropertyName("licence")]
        public ELicenceType Licence { get; set; }

        [JsonPropertyName("devicePlatform")]
        public EDevicePlatform DevicePlatform { get; set; }

        [JsonPropertyName("deviceName")]
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// Represents a device structure as returned from management service.
    /// </summary>
    public class UIGetManyDevices_DeviceStructure
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("osFullName")]
        public string OsFullName { get; set; }

        [JsonPropertyName("deviceType")]
        public EDeviceEnvironmentType DeviceType { get; set; }

        [JsonPropertyName("platform")]
        public EDevicePlatform Platform { get; set; }

        [JsonPropertyName("ipAddress")]
        public string IpAddress { get; set; }

        [JsonPropertyName("isConnected")]
        public bool IsConnected { get; set; }

        [JsonPropertyName("isUnauthorized")]
        public bool IsUnauthorized { get; set; }

        [JsonPropertyName("isRemovalPending")]
        public bool IsRemovalPending { get; set; }

        /// <summary>
        /// DeviceStatus, ELogLevel and the other enum types come from referenced namespaces; how
        /// their values appear in JSON depends on the serializer options in use.
        /// </summary>
        [JsonPropertyName("deviceStatus")]
        public DeviceStatus DeviceStatus { get; set; }

        [JsonPropertyName("lastBackupTaskStatus")]
        public ELogLevel LastBackupTaskStatus { get; set; }

        /// <summary>
        /// The three backup dates are long values with no unit fixed here; a device whose payload
        /// lacks such a date keeps zero.
        /// </summary>
        [JsonPropertyName("lastBackupDate")]
        public long LastBackupDate { get; set; }

        [JsonPropertyName("lastSuccessfulBackupDate")]
        public long LastSuccessfulBackupDate { get; set; }

        [JsonPropertyName("nextBackupDate")]
        public long NextBackupDate { get; set; }

        /// <summary>
        /// Groups reuses UIElementResult entries and stays null when the key is missing.
        /// </summary>
        [JsonPropertyName("groups")]
        public List<UIElementResult> Groups { get; set; }

        [JsonPropertyName("serviceVersion")]
        public string ServiceVersion { get; set; }

        [JsonPropertyName("versionStatus")]
        public EVersionStatus VersionStatus { get; set; }

        /// <summary>
        /// Functionalities lists capability values as an array; an absent key leaves it null, not
        /// empty.
        /// </summary>
        [JsonPropertyName("functionalities")]
        public EEndpointFunctionality[] Functionalities { get; set; }

        [JsonPropertyName("isWorker")]
        public bool IsWorker { get; set; }

        [JsonPropertyName("licenceType")]
        public ELicenceType LicenceType { get; set; }

        [JsonPropertyName("isQnapAgent")]
        public bool IsQnapAgent { get; set; }
        
        [JsonPropertyName("isCloudWorker")]
        public bool IsCloudWorker { get; set; }
    }
}
