/*
 * YAML model for a nameservers block: its search domains and server addresses as lists of strings,
 * each left null when absent.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration;

public class NameserversNode
{
    [YamlMember(Alias = "search", DefaultValuesHandling = DefaultValuesHandling.OmitNull)]
    public List<string> SearchDomains { get; set; }

    [YamlMember(Alias = "addresses", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public List<string> Addresses { get; set; }
}
