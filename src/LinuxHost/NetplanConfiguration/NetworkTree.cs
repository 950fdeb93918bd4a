/*
 * Root of the netplan network section, holding the version, renderer and the ethernet and bond
 * entries keyed by interface name.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    public class NetworkTree
    {
        /// <summary>
        /// Starts as 2, and its attribute sets no omit rule.
        /// </summary>
        [YamlMember(Alias = "version")]
        public int? Version { get; set; } = 2;

        [YamlMember(Alias = "renderer", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public string Renderer { get; set; }

        /// <summary>
        /// Each dictionary key becomes the entry's name under ethernets; a null or empty dictionary
        /// leaves the section out.
        /// </summary>
        [YamlMember(Alias = "ethernets", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public Dictionary<string, NetworkNodeBase> EthernetNetworks { get; set; }

        [YamlMember(Alias = "bonds", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
        public Dictionary<string, NetworkNodeBond> BondedNetworks { get; set; }
    }
}
