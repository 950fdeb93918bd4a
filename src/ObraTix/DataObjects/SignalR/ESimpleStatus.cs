using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Values are pinned from 0 to 6. Removed and Inaccessible come after Error, so a numeric
    /// comparison does not rank severity past Error.
    /// </summary>
    public enum ESimpleStatus
    {
        /// <summary>
        /// Unknown type - use only when there is an error
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Operation just in progress
        /// </summary>
        InProgress = 1,

        /// <summary>
        /// Operation ended with no error
        /// </summary>
        Ok = 2,

        /// <summary>
        /// Operation ended with non critical error
        /// </summary>
        Warning = 3,

        /// <summary>
        /// Operation ended with critical error
        /// </summary>
        Error = 4,

        /// <summary>
        /// Removed
        /// </summary>
        Removed = 5,

        /// <summary>
        /// Inaccessible
        /// </summary>
        Inaccessible = 6,
    }
}
