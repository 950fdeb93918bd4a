/*
 * Carries a single licence id for a consented-emails lookup, null until it is set.
 */
using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    public class GetEmailsWithConsentDTO
    {
        /// <summary>
        /// License Id
        /// </summary>
        public string LicenseId { get; set; } = null!;
    }
}
