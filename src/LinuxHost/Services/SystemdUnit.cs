/*
 * Unit section settings. Description defaults to empty, and each list of documentation and
 * ordering or dependency unit names defaults to an empty array rather than null.
 */
using System;


namespace LinuxHost.Services
{
    public class SystemdUnit
    {
        public string Description { get; set; } = string.Empty;
        public string[] Documentation { get; set; } = Array.Empty<string>();

        public string[] After { get; set; } = Array.Empty<string>();
        public string[] Before { get; set; } = Array.Empty<string>();
        public string[] Requires { get; set; } = Array.Empty<string>();
        public string[] Wants { get; set; } = Array.Empty<string>();
    }
}
