using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Values are implicit: Ok = 1, Warning = 2, Error = 3. Append only, since the numbers are what
    /// gets stored and sent.
    /// </summary>
    public enum EStorageStatus
    {
        /// <summary>
        /// Undefined type - use only when there is an error
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Proper configuration, ready to backup
        /// </summary>
        Ok,

        /// <summary>
        /// Proper configuration stopped on limit (disk space) or not available for example due to the Cloud limits
        /// </summary>
        Warning,

        /// <summary>
        /// Backup is stopped due to the limit or connection problems
        /// </summary>
        Error,
    }
}
