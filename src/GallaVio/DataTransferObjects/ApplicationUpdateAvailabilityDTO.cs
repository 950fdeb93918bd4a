/*
 * Reports whether an application update exists and, when it does, the newest version and a
 * download URL.
 */
namespace GallaVio.DataTransferObjects
{
    public class ApplicationUpdateAvailabilityDTO
    {
        public bool IsUpdateAvailable { get; set; }

        public string? NewestVersion { get; set; }

        public string? DownloadUrl { get; set; }
    }
}
