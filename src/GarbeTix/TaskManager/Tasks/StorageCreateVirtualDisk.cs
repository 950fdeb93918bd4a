/*
 * Creates a named virtual disk inside an existing disk group on a cluster node as a background
 * task. The constructor only stores the target node, group id, name, RAID level and allocation
 * percentage. runAsync then scans the node's groups for that id, throws if none matches, and asks
 * the matching group to create the disk, reporting progress at 10, 30 and 100.
 */
using System;
using System.Threading.Tasks;
using HostDefinition.Storage;
using NLog;
using HostDefinition.Cluster;

namespace GarbeTix.TaskManager.Tasks
{
    /// <summary>
    /// Task class for storage operations
    /// </summary>
    public class StorageCreateVirtualDisk : BackgroundTask
    {
        #region Fields

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IClusterNode _node;
        private readonly Guid _groupId;
        private readonly string _name;
        private readonly ERaidLevel _raidLevel;
        /// <summary>
        /// Passed unchanged to CreateVirtualDiskAsync as the share of the group to allocate, with
        /// no range check here.
        /// </summary>
        private readonly int _percentageAllocation;

        #endregion

        public StorageCreateVirtualDisk(IClusterNode node, Guid groupId, string name, ERaidLevel raidLevel, int percentageAllocation) : base()
        {
            _node = node;
            _groupId = groupId;
            _name = name;
            _raidLevel = raidLevel;
            _percentageAllocation = percentageAllocation;
            Name = $"Tworzenie wolumenu '{name}'";
        }

        #region Methods

        protected async override Task runAsync()
        {
            Progress = 10;
            VirtualDiskGroup? group = null;
            // The loop reads every group even after a match, so if several share the id, the last
            // one is used.
            await foreach (var g in _node.DiskManager.GetVirtualDiskGroupsAsync())
            {
                if (g.Id == _groupId)
                {
                    group = g;
                }
            }
            if (group == null)
            {
                throw new Exception($"Volume group {_groupId} not found");
            }

            Progress = 30;
            // Updates the display name once the group is known, so anyone watching Name also sees
            // the group's name.
            Name = $"Tworzenie wolumenu '{_name}' na grupie '{group.Name}'";
            var virtualDisk = await group.CreateVirtualDiskAsync(_name, _percentageAllocation, new VolumeOptions
            {
                RaidLevel = _raidLevel
            });
            _logger.Info($"Volume {virtualDisk.Name} created");
            Progress = 100;
        }

        #endregion
    }
}
