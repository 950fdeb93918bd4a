/*
 * Exposes a node's disk manager over HTTP. Physical disks, virtual disk groups and their volumes
 * are read from the node's async streams and copied into transport objects wrapped in
 * GenericResponse, with the request-abort token passed to each enumeration. Group-scoped actions
 * find their group by scanning the whole group list for the route id, and volume creation is
 * handed to the task manager, which returns a task id.
 */
using HostDefinition.Cluster;
using HostDefinition.Storage;
using Microsoft.AspNetCore.Mvc;
using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.Storage;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/storage")]
public class StorageController : ControllerBase
{
    [HttpGet("devices")]
    public async Task<ActionResult<GenericResponse<IEnumerable<StorageDevice>>>> ListPhysicalDisks(IClusterNode node)
    {
        var disks = new List<StorageDevice>();
        // Each disk is copied field by field, so only these five properties reach the client.
        await foreach (var d in node.DiskManager.GetPhysicalDisksAsync(HttpContext.RequestAborted))
        {
            disks.Add(new StorageDevice()
            {
                Capacity = d.Capacity,
                IsHotRemovable = d.IsHotRemovable,
                IsInitialized = d.IsInitialized,
                Path = d.Path,
                SmartOk = d.SmartOk
            });
        }

        return new GenericResponse<IEnumerable<StorageDevice>>(disks);
    }

    [HttpGet("groups")]
    public async Task<ActionResult<GenericResponse<IEnumerable<VolumeGroup>>>> ListVirtualDiskGroups(
        IClusterNode node)
    {
        var groups = new List<VolumeGroup>();
        await foreach (var d in node.DiskManager.GetVirtualDiskGroupsAsync(HttpContext.RequestAborted))
        {
            groups.Add(new VolumeGroup()
            {
                Id = d.Id,
                Name = d.Name,
                Capacity = d.Capacity,
                PhysicalDisks = d.PhysicalDisks.Select(pd => pd.Path)
            });
        }

        return new GenericResponse<IEnumerable<VolumeGroup>>(groups);
    }

    [HttpPost("groups")]
    public async Task<ActionResult<GenericResponse<VolumeGroup>>> CreateVirtualDiskGroup(IClusterNode node,
        [FromBody] CreateVolumeGroup request)
    {
        // These guards throw rather than return a result: the request, a non-empty name and at
        // least one device entry are required.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrEmpty(request.Name);
        ArgumentNullException.ThrowIfNull(request.Devices);
        ArgumentOutOfRangeException.ThrowIfLessThan(request.Devices.Count(), 1, nameof(request.Devices));

        var disks = new List<PhysicalDisk>();
        // Keeps only disks whose path appears in request.Devices. Unknown paths are skipped
        // silently, and a path listed twice still adds its disk once because the loop runs over
        // disks. Example: Devices ["a", "x"] with disks a and b yields just a.
        await foreach (var d in node.DiskManager.GetPhysicalDisksAsync(HttpContext.RequestAborted))
        {
            if(request.Devices.Contains(d.Path))
                disks.Add(d);
        }
        // Repeats the at-least-one check after filtering, because a request whose paths are all
        // unknown passes the first check but would match no disks.
        ArgumentOutOfRangeException.ThrowIfLessThan(disks.Count, 1, nameof(request.Devices));

        var group = await node.DiskManager.CreateVirtualDiskGroupAsync(request.Name, disks, HttpContext.RequestAborted);

        return Ok(new GenericResponse<VolumeGroup>(new VolumeGroup()
        {
            Id = group.Id,
            Name = group.Name,
            Capacity = group.Capacity,
            PhysicalDisks = group.PhysicalDisks.Select(pd => pd.Path)
        }));
    }

    [HttpGet("groups/{id:guid}/volumes")]
    public async Task<ActionResult<GenericResponse<IEnumerable<Volume>>>> ListVirtualDisks(IClusterNode node,
        Guid id)
    {
        VirtualDiskGroup? group = null;
        
        // The loop does not stop at a match, so every group is read and the last match wins.
        await foreach (var d in node.DiskManager.GetVirtualDiskGroupsAsync(HttpContext.RequestAborted))
            if(d.Id == id)
                group = d;

        if (group == null) return NotFound(new GenericResponse(){ IsSuccess = false, Error = "Group not found" });
            

        return Ok(new GenericResponse<IEnumerable<Volume>>(group.VirtualDisks.Select(v => new Volume()
        {
            Capacity = v.Capacity,
            MountPoints = v.MountPoints,
            Name = v.Name,
            Path = v.Path,
            UsedSpace = v.UsedSpace
        })));
    }
    
    [HttpPost("groups/{id:guid}/volumes")]
    public async Task<ActionResult<GenericResponse<Guid>>> CreateVirtualDisk(IClusterNode node, Guid id,
        [FromBody] CreateVolumeRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrWhiteSpace(request.Name);
        // Allocation must lie in 10..100 inclusive; 9 or 101 throws.
        ArgumentOutOfRangeException.ThrowIfGreaterThan(request.PercentageAllocation, 100, nameof(request.PercentageAllocation));
        ArgumentOutOfRangeException.ThrowIfLessThan(request.PercentageAllocation, 10, nameof(request.PercentageAllocation));
        // Turns the enum check into a number so ThrowIfNegative can throw. A RaidLevel that names
        // no ERaidLevel member maps to -1 and fails, and a defined one maps to 0 and passes.
        ArgumentOutOfRangeException.ThrowIfNegative(Enum.IsDefined((ERaidLevel)request.RaidLevel) ? 0 : -1, nameof(request.RaidLevel));
        
        // The caller gets this task's id and can follow it through api/v1/task/{id}.
        var task = new TaskManager.Tasks.StorageCreateVirtualDisk(node, id, request.Name, (ERaidLevel)request.RaidLevel, request.PercentageAllocation);
        
        await TaskManager.TaskMan.Create(node).StartTaskAsync(task);
        
        return Ok(new GenericResponse<Guid>(task.Id));
    }
    
    [HttpGet("groups/{id:guid}/volumes/{name}")]
    public async Task<ActionResult<GenericResponse<VolumeExtended>>> GetVolume(IClusterNode node,
        Guid id, string name)
    {
        VirtualDiskGroup? group = null;
        await foreach (var g in node.DiskManager.GetVirtualDiskGroupsAsync(HttpContext.RequestAborted))
            if(g.Id == id)
                group = g;
        
        if (group == null) return NotFound(new GenericResponse(){ IsSuccess = false, Error = "Group not found" });
        
        // String equality makes the name match exact and case-sensitive, and the first volume with
        // that name is taken.
        var volume = group.VirtualDisks.FirstOrDefault(v => v.Name == name);
        if (volume == null) return NotFound(new GenericResponse(){ IsSuccess = false, Error = "Volume not found" });

        // RaidLevel is exposed as the enum's integer value, the same form CreateVirtualDisk
        // accepts.
        var v = new VolumeExtended()
        {
            Capacity = volume.Capacity,
            MountPoints = volume.MountPoints,
            Name = volume.Name,
            Path = volume.Path,
            RaidLevel = (int)volume.Options.RaidLevel,
            Mirrors = volume.Options.Mirrors,
            Stripes = volume.Options.Stripes,
        };
        
        return Ok(new GenericResponse<VolumeExtended>(v));
    }

}
