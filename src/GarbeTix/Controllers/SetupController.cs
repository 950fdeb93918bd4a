/*
 * Walks a cluster node through first-time setup: reporting status, choosing the working mode,
 * building storage from chosen disks, installing services under a license key, and finalizing.
 * Mode endpoints read and write node configuration keys directly. Storage, services and finalize
 * each configure a task object fully, hand it to a TaskMan created for the node, and return the
 * task's Id. Finalize requires the node to have reached ServicesInstalled first.
 */
using HostDefinition.Cluster;
using HostDefinition.Storage;
using Microsoft.AspNetCore.Mvc;
using NLog;
using GarbeTix.Helpers;
using GarbeTix.TaskManager;
using GarbeTix.TaskManager.Tasks;
using CyriNor.DataObjects.Setup;
using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.System;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/setup")]
public class SetupController : ControllerBase
{
    private readonly static Logger _logger = LogManager.GetCurrentClassLogger();
    
    [HttpGet]
    public Task<ActionResult<GenericResponse<object>>> GetState()
    {
        return Task.FromResult<ActionResult<GenericResponse<object>>>(
            Ok(new GenericResponse<object>(new object())));
    }
    
    [HttpGet("status")]
    public Task<ActionResult<GenericResponse<ENodeStatus>>> GetNodeStatus(IClusterNode node)
    {
        return Task.FromResult<ActionResult<GenericResponse<ENodeStatus>>>(
            Ok(new GenericResponse<ENodeStatus>(node.ConfigurationStatus.ToNodeStatus())));
    }
    
    [HttpGet("mode")]
    public async Task<ActionResult<GenericResponse<EWorkingMode>>> GetWorkingMode(IClusterNode node)
    {
        EWorkingMode mode = EWorkingMode.NotSet;
        // A missing key, unparsable text and "False" all leave NotSet. Only a value that parses to
        // true gives DMZ, so a node saved in any non-DMZ mode reads back as NotSet.
        if(bool.TryParse(await node.GetConfigurationAsync(HostDefinition.Cluster.ConfigurationKey.DemilitarizedZoneEnabled), out var enabled) && enabled)
        {
            mode = EWorkingMode.DMZ;
        }
        
        return Ok(new GenericResponse<EWorkingMode>(mode));
    }
    
    [HttpPost("mode")]
    public async Task<ActionResult<GenericResponse<EWorkingMode>>> SetWorkingMode(IClusterNode node, [FromBody] WorkingModeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        
        // Only DMZ-or-not is stored, as bool.ToString ("True"/"False"), which is the form
        // GetWorkingMode parses back.
        await node.SetConfigurationAsync(HostDefinition.Cluster.ConfigurationKey.DemilitarizedZoneEnabled, (request.Mode == EWorkingMode.DMZ).ToString());
        await node.SetConfigurationAsync(HostDefinition.Cluster.ConfigurationKey.PingTestAddress, request.TestAddress);
        // Runs after both writes so the recomputed status sees the new mode and test address
        // together.
        await node.RefreshNodeStatusAsync();
        
        // Returned as a plain value, which converts implicitly to a 200 result just like Ok(...).
        return new GenericResponse<EWorkingMode>
        {
            IsSuccess = true,
            Result = request.Mode
        };
    }
    
    [HttpPost("storage")]
    public async Task<ActionResult<GenericResponse<Guid>>> SetupStorage(IClusterNode node, [FromBody] StorageSetupRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(request.Devices);
        
        ArgumentOutOfRangeException.ThrowIfLessThan(request.Devices.Count(), 1, nameof(request.Devices));
        // Maps the IsDefined check to 0 or -1 so ThrowIfNegative rejects raw numbers outside
        // ERaidLevel. For example, an undefined value yields -1 and throws.
        ArgumentOutOfRangeException.ThrowIfNegative(Enum.IsDefined((ERaidLevel)request.RaidLevel) ? 0 : -1, nameof(request.RaidLevel));
        
        List<PhysicalDisk> disks = [];
        // Keeps disks whose Path exactly equals a requested device. Unknown paths are dropped
        // silently, and each physical disk is visited once, so repeated paths in the request add
        // it only once.
        await foreach (var disk in node.DiskManager.GetPhysicalDisksAsync(HttpContext.RequestAborted))
        {
            if (request.Devices.Contains(disk.Path))
                disks.Add(disk);
        }
        
        _logger.Info("Disks found: {0} ({1})", disks.Count, string.Join(", ", disks.Select(d => d.Path)));
        
        // After filtering, at least one requested path must exist on this node. A request whose
        // paths all fail to match throws here, even though the earlier count check passed.
        ArgumentOutOfRangeException.ThrowIfLessThan(disks.Count, 1, nameof(request.Devices));
        
        StorageInitializationTask initializationTask = new(node);
        initializationTask.SetRaidLevel((ERaidLevel)request.RaidLevel);
        initializationTask.AddPhysicalDisks(disks);
        
        var man = TaskMan.Create(node);
        // RAID level and disks must be set before the task is started.
        await man.StartTaskAsync(initializationTask);
        
        return Ok(new GenericResponse<Guid>(initializationTask.Id));
    }
    
    [HttpPost("services")]
    public async Task<ActionResult<GenericResponse<Guid>>> SetupServices(IClusterNode node, [FromBody] ServiceSetupRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Rejects null, empty and whitespace-only keys before any task is created.
        ArgumentException.ThrowIfNullOrWhiteSpace(request.LicenseKey);
        
        ServicesInitializationTask initializationTask = new(node);
        initializationTask.SetLicenseKey(request.LicenseKey);
        
        var man = TaskMan.Create(node);
        await man.StartTaskAsync(initializationTask);
        
        return Ok(new GenericResponse<Guid>(initializationTask.Id));
    }
    
    [HttpPost("finalize")]
    public async Task<ActionResult<GenericResponse<Guid>>> FinalizeSetup(IClusterNode node)
    {
        // Any other status, whether earlier or later in setup, returns 400 without starting the
        // finalize task.
        if(node.ConfigurationStatus != HostDefinition.Cluster.ENodeConfigurationStatus.ServicesInstalled)
        {
            return BadRequest(new GenericResponse()
            {
                IsSuccess = false,
                Error = "Device is invalid state"
            });
        }
        
        FinalizeInitializationTask initializationTask = new(node);
        var man = TaskMan.Create(node);
        await man.StartTaskAsync(initializationTask);

        return Ok(new GenericResponse<Guid>(initializationTask.Id));
    }
}
