namespace LinuxHost.Services
{
    /// <summary>
    /// Mount section: the device, where it is mounted, its file system type and mount options.
    /// </summary>
    public class SystemdMount
    {
        public string What { get; set; } = string.Empty;
        public string Where { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string Options { get; set; } = string.Empty;
    }
}
