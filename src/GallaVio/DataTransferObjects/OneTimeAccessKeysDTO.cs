/*
 * Pairs a Guid access key id with its secret string.
 */
using System;

namespace GallaVio.DataTransferObjects
{
    public class OneTimeAccessKeysDTO
    {
        public Guid AccessKeyId { get; set; }

        public string AccessKeySecret { get; set; } = null!;
    }
}
