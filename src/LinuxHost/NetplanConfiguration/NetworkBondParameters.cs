using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace LinuxHost.NetplanConfiguration;

/// <summary>
/// Maps to the bond "parameters" block. Every member except Mode is omitted from the YAML while
/// null, so only explicitly set tunables reach the file and the tool's own defaults apply to the
/// rest.
/// </summary>
public class NetworkBondParameters
{
    /// <summary>
    /// Specifies the global LACP rate, can be slow (30 seconds) or fast (1 second).
    /// Only useful in 802.3ad mode
    /// </summary>
    [YamlMember(Alias = "lacp-rate", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string LinkAggregationControlProtocolRate { get; set; }

    /// <summary>
    /// Specifies the time in milliseconds between monitor checks of adapter mii status
    /// </summary>
    [YamlMember(Alias = "mii-monitor-interval", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string MiiMonitorInterval { get; set; }

    /// <summary>
    /// The minimal number of links to be up on each bond.
    /// If less links are up, then the bond is marked as down.
    /// </summary>
    [YamlMember(Alias = "min-links", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public int? MinimalNumberOfLinks { get; set; }

    /// <summary>
    /// This policy exclusively indicates how outgoing traffic is distributed on the group and with no means of influencing it that could be useful for, example, load balancing.
    /// </summary>
    [YamlMember(Alias = "transmit-hash-policy", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string TransmitHashPolicy { get; set; }

    /// <summary>
    /// Specifies the enabled bonding slaves on selection logic. Only useful for 802.3ad mode.
    /// </summary>
    [YamlMember(Alias = "ad-select", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string AggregationSelectionLogic { get; set; }

    /// <summary>
    /// Specifies if all adapters must be up in order to transition hardware declared as up to an active state.
    /// </summary>
    [YamlMember(Alias = "all-members-active", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public bool? AllMembersActive { get; set; } = null;

    /// <summary>
    /// Written as a string and passed through untouched, so no unit is applied here; the value must
    /// already be in the form the network tool accepts for "arp-interval".
    /// </summary>
    [YamlMember(Alias = "arp-interval", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string ARPInterval { get; set; }

    /// <summary>
    /// Addresses probed by ARP monitoring. A null or empty list is omitted entirely rather than
    /// written as an empty sequence.
    /// </summary>
    [YamlMember(Alias = "arp-ip-targets", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public List<string> ARPTargetIPs { get; set; }

    /// <summary>
    /// Specifies whether or not ARP probes and replies should be validated
    /// </summary>
    [YamlMember(Alias = "arp-validate", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string ARPValidate { get; set; }

    /// <summary>
    /// Emitted verbatim under "arp-all-targets"; null leaves the key out so the tool's default
    /// applies.
    /// </summary>
    [YamlMember(Alias = "arp-all-targets", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string ARPAllTargets { get; set; }

    /// <summary>
    /// Specifies the time, in milliseconds, to wait before enabling a slave after a link recovery has been detected.
    /// </summary>
    [YamlMember(Alias = "up-delay", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string UpDelay { get; set; }

    /// <summary>
    /// Specifies the time, in milliseconds, to wait before disabling a slave after a link failure has been detected.
    /// </summary>
    [YamlMember(Alias = "down-delay", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string DownDelay { get; set; }

    /// <summary>
    /// fail_over_mac Specifies whether active-backup mode should set all slaves to the same MAC address at enslavement (the traditional behavior), or, when set to a non-zero value, perform special handling of the bond's MAC addresses in accordance with the selected policy.
    /// </summary>
    [YamlMember(Alias = "fail-over-mac-policy", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string FailOverMacPolicy { get; set; }

    /// <summary>
    /// Specifies the number of sent packages before switching to next adapter. Only useful in balance-rr mode.
    /// </summary>
    [YamlMember(Alias = "packets-per-member", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string PacketsPerMember { get; set; }

    /// <summary>
    /// Specifies the reselection policy for the primary member. This affects how the primary member is chosen as the active member for the purpose of selecting the bond's outgoing traffic member, as well as when balance due to bandwidth of the primary member changes and how it interacts with the fail_over_mac parameter.
    /// </summary>
    [YamlMember(Alias = "primary-reselect-policy", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string PrimaryReselectPolicy { get; set; }

    /// <summary>
    /// Specifies the number of group membership report IGMP packets to be resent. Values ranging from 1 - 5.
    /// </summary>
    [YamlMember(Alias = "resend-igmp", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string ResendIGMP { get; set; }

    /// <summary>
    /// Sets the interval for sending learning packets (gratuitous ARP or unsolicited IPv6 Neighbor Advertisement) to switches. Use 0 to disable.
    /// </summary>
    [YamlMember(Alias = "learn-packet-interval", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string LearnPacketInterval { get; set; }

    /// <summary>
    /// A string (Eg: “eth0”) specifying which member is the primary device. The defined member will always be the active device while it is available.
    /// </summary>
    [YamlMember(Alias = "primary", DefaultValuesHandling = DefaultValuesHandling.OmitNull | DefaultValuesHandling.OmitEmptyCollections)]
    public string Primary { get; set; }

    /// <summary>
    /// BondMode defines the bond mode to use, see kernel documentation for mode descriptions
    /// </summary>
    [YamlMember(Alias = "mode")]
    public string Mode { get; set; } = string.Empty;
}
