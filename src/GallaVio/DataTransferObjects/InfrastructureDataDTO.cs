/*
 * Wraps one infrastructure id and serializes it as infrastructureId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    public class InfrastructureDataDTO
    {
        /// <summary>
        /// Required never fails on a non-nullable Guid, Guid.Empty included, because the value
        /// cannot be null.
        /// </summary>
        [Required]
        [JsonPropertyName("infrastructureId")]
        public Guid InfrastructureId { get; set; }
    }
}
