/*
 * Gathers one unit file's sections in one object. Unit and Install are always present, and each
 * type-specific section is nullable, so a unit can carry only the ones it needs.
 */
using System.IO;

namespace LinuxHost.Services
{
    public class SystemdUnitFile
    {
        public SystemdUnit Unit { get; set; }

        // Extended unit sections
        public SystemdService? Service { get; set; }
        public SystemdSocket? Socket { get; set; }
        public SystemdTimer? Timer { get; set; }
        public SystemdPath? Path { get; set; }
        public SystemdMount? Mount { get; set; }
        public SystemdMount? Automount { get; set; }   // same fields as Mount
        public SystemdSwap? Swap { get; set; }
        public SystemdSlice? Slice { get; set; }
        public SystemdInstall Install { get; set; }

    }
}
