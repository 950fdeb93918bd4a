/*
 * Socket section settings with a backlog of 64. Null IPv6Only or BindToDevice means the directive
 * is left unset.
 */
namespace LinuxHost.Services
{
    public class SystemdSocket
    {
        public bool Accept { get; set; }
        public string ListenStream { get; set; } = string.Empty;
        public string Service { get; set; } = string.Empty;

        public int Backlog { get; set; } = 64;
        public bool? IPv6Only { get; set; }
        public string? BindToDevice { get; set; }
    }
}
