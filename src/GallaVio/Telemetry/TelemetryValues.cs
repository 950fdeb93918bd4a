/*
 * Defines the telemetry kinds and the interface through which each telemetry value reports its
 * kind as TelemetryType.
 */
using System.Text.Json.Serialization;

namespace GallaVio.Telemetry
{
    public enum ETelemetryType
    {
        /// <summary>
        /// Unknown is 0, the value an unset ETelemetryType reads as.
        /// </summary>
        Unknown = 0,
        ExecutionCounter = 1,
        ErrorCounter = 2,
        BackupPerformance = 3,
        DevicePerformance = 4,
        NetworkPerformance = 5,
        RestorePerformance = 6,
        ServerPerformance = 7
    }

    public interface ITelemetryValue
    {
        ETelemetryType TelemetryType { get; }
    }
}
