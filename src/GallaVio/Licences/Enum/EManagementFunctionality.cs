/*
 * Numbered implicitly from Unknown = 0, which puts EldalinStorage at 5 and FTPStorage at 6.
 */
namespace GallaVio.Licences.Enum
{
    public enum EManagementFunctionality
    {
        Unknown = 0,
        Support,
        LocalFileStorage,
        SMBStorage,
        AmazonS3Storage,
        EldalinStorage,
        FTPStorage
    }
}
