/*
 * Swap section settings: device, label and a priority defaulting to 0.
 */
namespace LinuxHost.Services
{
    public class SystemdSwap
    {
        public string What { get; set; } = string.Empty;
        public string Label { get; set; } = string.Empty;
        public int Priority { get; set; } = 0;
    }
}
