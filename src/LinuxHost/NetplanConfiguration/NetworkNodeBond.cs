/*
 * A netplan bond entry: the shared interface settings plus its member interface names and bond
 * parameters.
 */
using System.Collections.Generic;

using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration
{
    public class NetworkNodeBond : NetworkNodeBase
    {
        [YamlMember(Alias = "interfaces")]
        public List<string> Adapters { get; set; }

        [YamlMember(Alias = "parameters")]
        public NetworkBondParameters Parameters { get; set; }
    }
}
