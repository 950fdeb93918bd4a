/*
 * Storage kinds, where S3Compatible is implicitly 1, following Unknown = 0.
 */
namespace GallaVio.Shared
{
    public enum EEldalinStorageType
    {
        Unknown = 0,
        S3Compatible
    }
}
