/*
 * Creates APFS volumes in a disk group by passing the group's Name and the request on to
 * AppleDiskManager, and rejects any RAID level other than Unknown.
 */
using HostDefinition.Storage;

namespace AppleHost.ApfsDiskObjects {
    public class AppleVirtualDiskGroup : VirtualDiskGroup {
        private readonly AppleDiskManager _manager;
        public AppleVirtualDiskGroup(AppleDiskManager manager) {
            ArgumentNullException.ThrowIfNull(manager); _manager = manager;
        }

        public override async Task<VirtualDisk> CreateVirtualDiskAsync(string name, int allocation, VolumeOptions options) {
            if (options.RaidLevel != ERaidLevel.Unknown)
                throw new NotSupportedException("APFS does not support software RAID volumes. Use ERaidLevel.Unknown.");

            // A null result from the manager becomes a plain Exception, so callers never get a
            // null disk.
            return await _manager.CreateVirtualDiskAsync(Name, name, allocation, options)
                ?? throw new Exception("Unable to create APFS volume");
        }
    }
}
