/*
 * Wraps one ELicencePackageStatus, which reads as Unknown (value 0) while it is unset.
 */
using GallaVio.DataTransferObjects.Enums;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageVerificationResultDTO
    {
        public ELicencePackageStatus Result { get; set; }
    }
}
