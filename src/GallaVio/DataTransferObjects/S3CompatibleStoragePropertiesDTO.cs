/*
 * Locates S3-compatible storage by bucket name and service URL, with an optional container name.
 */
namespace GallaVio.DataTransferObjects
{
    public class S3CompatibleStoragePropertiesDTO
    {
        public string BucketName { get; set; } = null!;

        public string ServiceUrl { get; set; } = null!;

        public string? ContainerName { get; set; }
    }
}
