using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    /// <summary>
    /// One routing entry. With no TargetNetwork set, the route is the default route.
    /// </summary>
    public class RouteNode
    {
        /// <summary>
        /// Used verbatim as the "to" value for the default route.
        /// </summary>
        public const string DefaultRoute = "default";

        /// <summary>
        /// The target network, the default route unless set.
        /// </summary>
        [YamlMember(Alias = "to")]
        public string TargetNetwork { get; set; } = DefaultRoute;

        /// <summary>
        /// The gateway for the address
        /// </summary>
        [YamlMember(Alias = "via")]
        public string Gateway { get; set; } = string.Empty;

        /// <summary>
        /// The priority of this route.
        /// </summary>
        [YamlMember(Alias = "metric", DefaultValuesHandling = DefaultValuesHandling.OmitNull)]
        public int? Priority { get; set; }
    }
}
