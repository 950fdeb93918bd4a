/*
 * Carries an optional infrastructure id, kept as a string rather than a Guid.
 */
namespace GallaVio.DataTransferObjects
{
    public class SendUserLogDTO
    {
        public string? InfrastructureId { get; set; }
    }
}
