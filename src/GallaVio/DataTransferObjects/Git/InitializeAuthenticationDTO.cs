/*
 * Holds a licence key, a base URL and a driver name; IsReadOnly is optional and stays null when
 * omitted.
 */
namespace GallaVio.DataTransferObjects.Git
{
    public sealed class InitializeAuthenticationDto
    {
        public string LicenceKey { get; set; } = null!;
        public string BaseUrl { get; set; } = null!;
        public string Driver { get; set; } = null!;
        public bool? IsReadOnly { get; set; }
    }
}
