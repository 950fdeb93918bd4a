namespace HostDefinition.Networking;

/// <summary>
/// Stored values are offset by one from the kernel bonding mode numbers in the summaries, since
/// Unknown takes zero.
/// </summary>
public enum EBondingMode
{
    Unknown = 0,

    /// <summary>
    /// Round-robin policy
    /// Transmit packets in sequential order from the first available slave through the last <br/>
    /// Mode 0 provides load balancing and fault tolerance.
    /// </summary>
    RoundRobin = 1,

    /// <summary>
    /// Active-Backup policy
    /// Only one slave in the bond is active. A different slave becomes active if, and only if, the active slave fails. <br/>
    /// Mode 1 provides fault tolerance.
    /// </summary>   
    ActiveBackup = 2,

    /// <summary>
    /// XOR policy
    /// Transmit based on the selected transmit hash policy. The default policy is a simple [(source MAC address XOR’d with destination MAC address XOR packet type ID) modulo slave count]. <br/>
    /// Mode 2 provides load balancing and fault tolerance.
    /// </summary>
    BalanceXor = 3,

    /// <summary>
    /// Broadcast policy
    /// Transmits everything on all slave interfaces. <br/>
    /// Mode 3 provides fault tolerance.
    /// </summary>
    Broadcast = 4,

    /// <summary>
    /// IEEE 802.3ad Dynamic link aggregation
    /// Creates aggregation groups that share the same speed and duplex settings. Uses all slaves in the active aggregator according to the 802.3ad specification.
    /// </summary>
    DynamicLinkAggregation = 5,

    /// <summary>
    /// Adaptive transmit load balancing
    /// Channel bonding that does not require any special switch support. The outgoing traffic is distributed according to the current load(computed relative to the speed) on each slave. Incoming traffic is received by the current slave.
    /// </summary>
    TransmitLoadBalancing = 6,

    /// <summary>
    /// Adaptive load balancing
    /// Includes balance-tlb plus receive load balancing (rlb) for IPV4 traffic, and does not require any special switch support. 
    /// The receive load balancing is achieved by ARP negotiation. The bonding driver intercepts the ARP Replies sent by the local system on their way out and overwrites the source hardware address with the unique hardware address of one of the slaves in the bond such that different peers use different hardware addresses for the server.
    /// </summary>
    AdaptiveLoadBalancing = 7,
}
