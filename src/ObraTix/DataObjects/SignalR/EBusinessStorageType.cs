using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.SignalR
{
    /// <summary>
    /// Values are implicit and follow declaration order, from Local = 1 up to XBAStorage = 13. A
    /// new storage kind must go at the end, since inserting one shifts the stored number of every
    /// later kind.
    /// </summary>
    public enum EBusinessStorageType
    {
        /// <summary>
        /// undefined value - use only for debugging or default value
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Local drive
        /// </summary>
        Local,

        /// <summary>
        /// Network drive
        /// </summary>
        SMB,

        /// <summary>
        /// FTP server
        /// </summary>
        FTP,

        /// <summary>
        /// Microsoft 365 account
        /// </summary>
        Microsoft365,

        /// <summary>
        /// Amazon S3 solutions
        /// </summary>
        AmazonS3,

        /// <summary>
        /// S3 Compatible solutions
        /// </summary>
        S3Compatible,

        /// <summary>
        /// Eldalin Cloud
        /// </summary>
        EldalinCloud,

        /// <summary>
        /// NFS server
        /// </summary>
        NFS,

        /// <summary>
        /// Wasabi solutions
        /// </summary>
        Wasabi,

        /// <summary>
        /// backblaze.com B2 solutions
        /// </summary>
        BackblazeB2,

        /// <summary>
        /// Google Cloud Platform solutions
        /// </summary>
        GoogleCloudStorage,

        /// <summary>
        /// Microsoft Azure solutions
        /// </summary>
        Azure,

        /// <summary>
        /// Other XBA Storage solutions
        /// </summary>
        XBAStorage,
    }
}
