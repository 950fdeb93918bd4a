using System;

namespace LinuxHost.Services
{
    /// <summary>
    /// Install section: the targets and units that pull this unit in when it is enabled.
    /// </summary>
    public class SystemdInstall
    {
        public string[] WantedBy { get; set; } = Array.Empty<string>();
    }
}
