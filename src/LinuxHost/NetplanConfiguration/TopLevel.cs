using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    /// <summary>
    /// This is the top node for the configuration files.
    /// </summary>
    public class TopLevel
    {
        /// <summary>
        /// Root of the YAML document, so the output starts with "network:". The required modifier
        /// forces callers to set it, yet null is still accepted.
        /// </summary>
        [YamlMember(Alias = "network")]
        public required NetworkTree? Network { get; set; }
    }
}
