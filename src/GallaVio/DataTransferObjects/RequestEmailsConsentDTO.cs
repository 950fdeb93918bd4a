namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// Requests consent for the given addresses; defaults to an empty array, never null.
    /// </summary>
    public class RequestEmailsConsentDTO
    {
        /// <summary>
        /// License Id
        /// </summary>
        public string LicenseId { get; set; } = null!;

        /// <summary>
        /// Account email addresses
        /// </summary>
        public string[] Addresses { get; set; } = [];
    }
}
