/*
 * Describes a cloud error as an ECloudErrorCode value plus a message text.
 */
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects
{
    public class CloudErrorDTO
    {
        public ECloudErrorCode ErrorCode { get; set; }

        public string Message { get; set; } = null!;
    }
}
