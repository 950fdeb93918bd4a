/*
 * Links a user id to a licence id, both kept as strings.
 */
namespace GallaVio.DataTransferObjects
{
    public class UserLicenceIdDTO
    {
        public string UserId { get; set; } = null!;

        public string LicenceId { get; set; } = null!;
    }
}
