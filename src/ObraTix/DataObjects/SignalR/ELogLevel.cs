using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Implicit values run from Info = 1 to Success = 4. Success comes after Error by number, so
    /// ordering by value is not ordering by severity.
    /// </summary>
    public enum ELogLevel
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Only informations
        /// </summary>
        Info,

        /// <summary>
        /// Errors with required interactions
        /// </summary>
        Warning,

        /// <summary>
        /// Only errors
        /// </summary>
        Error,

        /// <summary>
        /// Successfully confirmed operation
        /// </summary>
        Success,
    }
}
