using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using HostDefinition.Storage;
using HostDefinition.Services;
using NLog;
using HostDefinition.Cluster;
using System.IO;
using System.Text.Json;

namespace GarbeTix.TaskManager.Tasks
{
    /// <summary>
    /// Task class for storage operations
    /// </summary>
    public class StorageInitializationTask : BackgroundTask
    {
        #region Fields
        
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly IClusterNode _node;
        private const string VolumeGroupName = "eldalin-vg";
        private const string LogicalVolumeName = "eldalin-lv";
        private readonly List<PhysicalDisk> _physicalDisks = new();
        private ERaidLevel _raidLevel = ERaidLevel.Mirroring;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StorageInitializationTask"/> class.
        /// </summary>
        /// <param name="node">The cluster node on which to perform storage initialization.</param>
        public StorageInitializationTask(IClusterNode node)
        {
            ArgumentNullException.ThrowIfNull(node);
            _node = node;
            Name = "Storage initialization";
        }

        #endregion

        #region Methods

        #region Public Methods

        /// <summary>
        /// Adds a physical disk to the initialization task.
        /// </summary>
        /// <param name="disk">The physical disk to add.</param>
        public void AddPhysicalDisk(PhysicalDisk disk)
        {
            // Locks on the task instance so that adding disks cannot interleave with SetRaidLevel.
            // Once the task is running or completed, the disk list is frozen and both setters
            // throw.
            lock (this)
            {
                ArgumentOutOfRangeException.ThrowIfEqual(IsCompleted, true);
                ArgumentOutOfRangeException.ThrowIfEqual(IsRunning, true);
                // Disks are deduplicated by Path, so adding the same disk twice is a silent no-op.
                if (_physicalDisks.Any(p => p.Path == disk.Path))
                {
                    return;
                }
                _physicalDisks.Add(disk);
            }
        }

        /// <summary>
        /// Adds multiple physical disks to the initialization task.
        /// </summary>
        /// <param name="disks">The collection of physical disks to add.</param>
        public void AddPhysicalDisks(IEnumerable<PhysicalDisk> disks)
        {
            foreach (var disk in disks)
            {
                AddPhysicalDisk(disk);
            }
        }

        /// <summary>
        /// Sets the RAID level for the volume group.
        /// </summary>
        /// <param name="level">The RAID level to use.</param>
        public void SetRaidLevel(ERaidLevel level)
        {
            lock (this)
            {
                ArgumentOutOfRangeException.ThrowIfEqual(IsCompleted, true);
                ArgumentOutOfRangeException.ThrowIfEqual(IsRunning, true);
                _raidLevel = level;
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Runs the storage initialization task.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Thrown when a specified physical disk is already initialized or when the volume group already exists.
        /// </exception>
        protected async override Task runAsync()
        {
            // Check if physical disks are not initialized
            var validDisks = new List<PhysicalDisk>();
            // Only disks the node currently reports are kept. A requested path the node does not
            // list is silently dropped rather than reported, so validDisks can be smaller than the
            // requested set, or empty.
            await foreach (var disk in _node.DiskManager.GetPhysicalDisksAsync())
            {
                if (_physicalDisks.Select(p => p.Path).Contains(disk.Path))
                {
                    // Any requested disk that is already initialized aborts the whole task before
                    // the volume group is created.
                    if (disk.IsInitialized)
                    {
                        throw new InvalidOperationException($"Disk {disk.Path} is already initialized");
                    }
                    validDisks.Add(disk);
                }
            }
            Progress = 5;


            // Check if volume group eldalin-vg exists
            await foreach (var group in _node.DiskManager.GetVirtualDiskGroupsAsync())
            {

                // The volume group name is fixed, so the task can succeed at most once per node. A
                // second run fails here instead of overwriting existing storage.
                if (group.Name == VolumeGroupName)
                {
                    throw new InvalidOperationException($"Volume group eldalin-vg already exists");
                }
            }

            Progress = 10;

            // Create volume group eldalin-vg
            var volumeGroup = await _node.DiskManager.CreateVirtualDiskGroupAsync(VolumeGroupName, validDisks);


            Progress = 15;

            // Create logical volume eldalin-lv using 100% of the volume group
            var logicalVolume = await volumeGroup.CreateVirtualDiskAsync(LogicalVolumeName, 100, new VolumeOptions
            {
                RaidLevel = _raidLevel,
            });

            _logger.Info($"Created volume {logicalVolume.Name} with {logicalVolume.Capacity} bytes");


            Progress = 50;
            // Mount logical volume eldalin-lv at /mnt/storage
            await _node.DiskManager.AddMountPointAsync(logicalVolume, "/mnt/storage");

            Progress = 75;
            // Create access key pair
            var accessKeyId = Guid.NewGuid().ToString();
            var secretAccessKey = Guid.NewGuid().ToString();

            // create .env/zenko.env file in /srv/eldalin
            var path = "/srv/eldalin/.env";
            Directory.CreateDirectory(path);
            // CreateText truncates any existing file, so keys from an earlier run are replaced.
            using (var writer = File.CreateText(path + "/zenko.env"))
            {
                await writer.WriteLineAsync("S3DATAPATH=/datastore");
                await writer.WriteLineAsync("S3METADATAPATH=/metadata");
                await writer.WriteLineAsync($"SCALITY_ACCESS_KEY_ID={accessKeyId}");
                await writer.WriteLineAsync($"SCALITY_SECRET_ACCESS_KEY={secretAccessKey}");
            }

            // create .s3_configuration file in /srv/eldalin
            using (var writer = File.CreateText("/srv/eldalin/.s3_configuration"))
            {
                // This file carries the same credentials as the env file, plus the bucket name, in
                // JSON.
                await writer.WriteAsync(JsonSerializer.Serialize(new S3ConfigurationFile
                {
                    AccessKeyId = accessKeyId,
                    SecretAccessKey = secretAccessKey,
                    BucketName = "eldalin"
                }));
            }


            Service? service = null;

            try
            {
                // A missing service is signalled by InvalidOperationException. An existing service
                // is reused as is, so its configuration is not checked against the newly written
                // keys.
                service = await _node.ServiceManager.GetServiceAsync("eldalin-storage");
                _logger.Info("Storage service found");
            }
            catch (InvalidOperationException)
            {
                _logger.Error("Storage service not found, creating...");
                service = await _node.ServiceManager.CreateServiceAsync(new Service
                {
                    Name = "eldalin-storage",
                    Type = EServiceProviderType.Container,
                    Configuration = new DockerContainer
                    {
                        EnvironmentVariablesFiles = ["/srv/eldalin/.env/zenko.env"],
                        Image = "zenko/cloudserver:latest-7.70.10",
                        Ports = ["9000:8000"],
                        VolumeMounts = new Dictionary<string, string>
                        {
                            { "/mnt/storage/datastore", "/datastore" },
                            { "/srv/eldalin/.metadata", "/metadata" }
                        }
                    }
                });
            }

            Progress = 80;

            // Runs only after the mount and config files exist, since the container depends on
            // both.
            await _node.ServiceManager.EnableServiceAsync(service.Id);

            Progress = 100;

            // update node status
            await _node.RefreshNodeStatusAsync();
        }

        #endregion

        #endregion
    }
}
