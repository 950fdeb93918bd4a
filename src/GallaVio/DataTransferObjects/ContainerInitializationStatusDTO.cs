/*
 * Holds an optional instance URL, which stays null until a value is assigned.
 */
namespace GallaVio.DataTransferObjects
{
    public class ContainerInitializationStatusDTO
    {
        public string? InstanceUrl { get; set; }
    }
}
