using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// There is no 0 member, so a default value of 0 matches no named status. Values are grouped by
    /// hundreds, with Ok at 1, the space warning at 101, and failures from 201.
    /// </summary>
    public enum EStorageStatusInfo
    {
        Ok = 1,
        LowSpace = 101,
        NoSpaceLeft = 201,

        /// <summary>
        /// Configuration problem (access rights etc...)
        /// Could be also problem with credentials
        /// </summary>
        InvalidConfiguration = 202,

        /// <summary>
        /// Connection turnel via https is broken
        /// </summary>
        ConnectionProblem = 203,

        NoDefaultWorkerAssigned = 204,
    }
}
