/*
 * One telemetry record made of a Guid id, a long date and a polymorphic ITelemetryValue.
 */
using System;

namespace GallaVio.Telemetry
{
    public class TelemetryEntry
    {
        public Guid Id { get; set; }

        public long Date { get; set; }

        public ITelemetryValue Value { get; set; }
    }
}
