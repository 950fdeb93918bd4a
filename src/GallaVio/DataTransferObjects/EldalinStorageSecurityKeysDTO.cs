/*
 * Holds an access key id together with its secret access key.
 */
namespace GallaVio.DataTransferObjects
{
    public class EldalinStorageSecurityKeysDTO
    {
        public string AccessKeyId { get; set; } = null!;

        public string SecretAccessKey { get; set; } = null!;
    }
}
