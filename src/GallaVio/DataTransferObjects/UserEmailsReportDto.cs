/*
 * Reports a licence id with a list of email hashes instead of plain addresses.
 */
using System.Collections.Generic;

namespace GallaVio.DataTransferObjects
{
    public class UserEmailsReportDto
    {
        public string LicenseId { get; set; } = null!;

        public List<string> EmailHashes { get; set; } = null!;
    }
}
