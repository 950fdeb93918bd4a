using System;

namespace LinuxHost.Services
{
    /// <summary>
    /// Service section. The defaults give a simple service with no command set and a restart after
    /// 10 seconds.
    /// </summary>
    public class SystemdService
    {
        public string Type { get; set; } = "simple";
        public string ExecStart { get; set; } = string.Empty;
        public string ExecStop { get; set; } = string.Empty;
        public string WorkingDirectory { get; set; } = string.Empty;

        public string User { get; set; } = string.Empty;
        public string Group { get; set; } = string.Empty;

        public bool Restart { get; set; } = true;
        /// <summary>
        /// Kept as a string so a value with a unit suffix can be stored as is.
        /// </summary>
        public string RestartSec { get; set; } = "10";
    }
}
