/*
 * Timer section settings. The calendar expression, unit and description default to empty strings.
 * Persistent defaults to false, and the scheduling tunables are whole numbers defaulting to 0.
 */
namespace LinuxHost.Services
{
    public class SystemdTimer
    {
        public string OnCalendar { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool Persistent { get; set; } = false;

        // Scheduling tunables
        public int AccuracySec { get; set; } = 0;
        public int RandomizedDelaySec { get; set; } = 0;
        public int OnBootSec { get; set; } = 0;
    }
}
