/*
 * Layout requested for a virtual disk: RAID level plus mirror and stripe counts.
 */
namespace HostDefinition.Storage;

public class VolumeOptions
{
    public ERaidLevel RaidLevel { get; set; }

    public int Mirrors { get; set; }

    public int Stripes { get; set; }
}
