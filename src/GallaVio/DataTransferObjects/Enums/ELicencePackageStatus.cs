/*
 * Licence package verification outcomes, with the failures numbered 1 to 5 and Ok set apart at
 * 9999.
 */
namespace GallaVio.DataTransferObjects.Enums
{
    public enum ELicencePackageStatus
    {
        Unknown = 0,
        NotFound = 1,
        NotValidYet = 2,
        Expired = 3,
        Blocked = 4,
        Changed = 5,

        Ok = 9999
    }
}
