using System;
using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Unknown is 0, so an unset status reads as Unknown. Values 1 to 3 run from too low to too
    /// high, so they can be compared by number.
    /// </summary>
    public enum EVersionStatus
    {
        /// <summary>
        /// Unknown status
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Version status: the device version is too low (needs update)
        /// </summary>
        VersionTooLow = 1,

        /// <summary>
        /// Version status: the device version is current
        /// </summary>
        VersionIsCurrent = 2,

        /// <summary>
        /// Version status: the device version is too high and can cause problems, if device will connect to the management panel
        /// </summary>
        VersionTooHigh = 3,
    }
}
