/*
 * Slice resource settings; weights default to 100 and memory and task limits to "infinity", which
 * systemd treats as no limit.
 */
using System;

namespace LinuxHost.Services
{
    public class SystemdSlice
    {
        public bool Delegate { get; set; }

        // Resource control
        public uint CPUWeight { get; set; } = 100;
        public string MemoryMax { get; set; } = "infinity";
        public uint IOWeight { get; set; } = 100;
        public string TasksMax { get; set; } = "infinity";
    }
}
