using System.Net.Mail;
using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// Withdraws consent for the given addresses; the array defaults to empty, never null.
    /// </summary>
    public class WithdrawEmailsConsent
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
