using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Defines state of immutability 
    /// </summary>
    public enum EImmutabilityStatus
    {
        /// <summary>
        /// Undefined type - use only when there is an error
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Immutability not available
        /// </summary>
        NotAvailable,

        /// <summary>
        /// Immutability is disabled
        /// </summary>
        Disabled,

        /// <summary>
        /// Immutability is enabled
        /// </summary>
        Enabled
    }
}
