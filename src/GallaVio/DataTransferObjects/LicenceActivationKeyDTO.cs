/*
 * Carries one activation key, which Required rejects when it is null, empty or whitespace.
 */
using System.ComponentModel.DataAnnotations;

namespace GallaVio.DataTransferObjects
{
    public class LicenceActivationKeyDTO
    {
        [Required]
        public string ActivationKey { get; set; } = null!;
    }
}
