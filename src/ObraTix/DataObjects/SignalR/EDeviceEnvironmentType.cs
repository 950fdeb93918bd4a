using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Values are implicit, from Physical = 1 to HyperVAgent = 6. Keep the order and append new
    /// environments last, or persisted environment numbers will be read as different environments.
    /// </summary>
    public enum EDeviceEnvironmentType
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// device is installed on physical hardware
        /// </summary>
        Physical,

        /// <summary>
        /// device is installed on virtual environment
        /// </summary>
        Virtual,

        /// <summary>
        /// device element type for our previous app Safe VM Suite
        /// </summary>
        SVS,

        /// <summary>
        /// device element type for Eldalin cloud installation (Eldalin is installed inside docker container)
        /// </summary>
        CloudDocker,

        /// <summary>
        /// device element type for our previous product on AWS and Azure
        /// </summary>
        VirtualAppliance,

        /// <summary>
        /// device element type for Eldalin agent running inside Hyper-V virtual machine
        /// </summary>
        HyperVAgent,
    }
}
