using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Invalid is 0, so an unset field reads as Invalid rather than as a usable password kind. The
    /// others are pinned to 1 to 3, and new kinds must take unused numbers.
    /// </summary>
    public enum EPasswordType
    {
        /// <summary>
        /// Invalid type - initial value or value occurred when error is occured
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// Eldalin default password - implemented in api layer
        /// </summary>
        Internal = 1,

        /// <summary>
        /// Password created by user - implemented in api layer
        /// </summary>
        External = 2,

        /// <summary>
        /// Encryption key password - implemented in api layer
        /// </summary>
        EncryptionKey = 3
    }
}
