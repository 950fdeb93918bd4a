/*
 * Describes a storage by its type, a properties string, optional known access keys, capacity, used
 * space and region. Capacity and UsedSpace are plain longs and carry no unit.
 */
using GallaVio.DataTransferObjects.Enums;
using GallaVio.Shared;

namespace GallaVio.DataTransferObjects
{
    public class EldalinStorageDataDTO
    {
        public EEldalinStorageType Type { get; set; }

        public string Properties { get; set; } = null!;

        public string[]? KnownAccessKeys { get; set; }

        public long Capacity { get; set; }

        public long UsedSpace { get; set; }
        
        public ERegion Region { get; set; }
    }
}
