/*
 * Maps the settings shared by netplan ethernet entries and bond entries to YAML keys, and
 * NetworkNodeBond extends it.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    /// <summary>
    /// Base class for all networks, ethernet or bonded.
    /// </summary>
    public class NetworkNodeBase
    {
        /// <summary>
        /// OmitDefaults means a false flag is left out of the YAML, so dhcp4 is written only when
        /// true.
        /// </summary>
        [YamlMember(Alias = "dhcp4", DefaultValuesHandling = DefaultValuesHandling.OmitDefaults)]
        public bool UseDhcpVersion4 { get; set; } = false;

        [YamlMember(Alias = "dhcp6", DefaultValuesHandling = DefaultValuesHandling.OmitDefaults)]
        public bool UseDhcpVersion6 { get; set; } = false;

        /// <summary>
        /// A null or empty address list is left out rather than written as an empty key.
        /// </summary>
        [YamlMember(Alias = "addresses", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public List<string> Addresses { get; set; }

        [YamlMember(Alias = "nameservers", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public NameserversNode? NameServers { get; set; }

        /// <summary>
        /// Routes are written only when the list holds at least one RouteNode.
        /// </summary>
        [YamlMember(Alias = "routes", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public List<RouteNode>? Routes { get; set; }
    }
}
