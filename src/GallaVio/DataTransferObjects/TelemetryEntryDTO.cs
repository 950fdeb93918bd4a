/*
 * Copies the id, date and value of a TelemetryEntry for transfer, while the parameterless
 * constructor lets serializers create empty instances.
 */
using System;
using GallaVio.Telemetry;

namespace GallaVio.DataTransferObjects
{
    public class TelemetryEntryDTO
    {
        public TelemetryEntryDTO()
        {
        }

        /// <summary>
        /// Value is typed object, so serializing it writes the runtime type's members, not only
        /// ITelemetryValue's TelemetryType.
        /// </summary>
        public TelemetryEntryDTO(TelemetryEntry entry)
        {
            Id = entry.Id;
            Date = entry.Date;
            Value = entry.Value;
        }

        public Guid Id { get; set; }

        public long Date { get; set; }

        public object Value { get; set; } = null!;
    }
}
