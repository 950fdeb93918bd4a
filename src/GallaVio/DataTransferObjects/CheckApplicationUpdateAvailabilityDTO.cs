/*
 * Holds a licence id, a current version string and an architecture string, each null until it is
 * set.
 */
namespace GallaVio.DataTransferObjects
{
    public class CheckApplicationUpdateAvailabilityDTO
    {
        public string LicenseId { get; set; } = null!;

        public string CurrentVersion { get; set; } = null!;

        public string Architecture { get; set; } = null!;
    }
}
