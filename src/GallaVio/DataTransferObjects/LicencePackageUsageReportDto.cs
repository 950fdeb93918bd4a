/*
 * Reports usage for a licence id as an integer count for each Guid key.
 */
using System;
using System.Collections.Generic;

namespace GallaVio.DataTransferObjects
{
    public class LicencePackageUsageReportDto
    {
        public string LicenseId { get; set; } = null!;

        public Dictionary<Guid, int> Usage { get; set; } = null!;
    }
}
