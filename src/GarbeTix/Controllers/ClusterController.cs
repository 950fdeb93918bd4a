/*
 * HTTP endpoints under api/v1/cluster that act on the IClusterNode bound to each action. They
 * cover reboot and power off, reading the DMZ flag, and checking that container images are
 * present. Every answer is wrapped in GenericResponse; the power actions return an empty object
 * once the node call completes.
 */
using CyriNor.DataObjects.Shared;
using HostDefinition.Cluster;
using HostDefinition.Services;
using Microsoft.AspNetCore.Mvc;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/cluster")]
public class ClusterController : ControllerBase
{
    [HttpPost("reboot")]
    public async Task<ActionResult<GenericResponse<object>>> Reboot(IClusterNode node)
    {
        await node.RebootAsync();
        return Ok(new GenericResponse<object>(new { }));
    }

    [HttpPost("poweroff")]
    public async Task<ActionResult<GenericResponse<object>>> PowerOff(IClusterNode node)
    {
        await node.PowerOffAsync();
        return Ok(new GenericResponse<object>(new { }));
    }

    [HttpGet("is_dmz")]
    public async Task<ActionResult<GenericResponse<bool>>> IsDemilitarizedZone(IClusterNode node)
    {
        // The flag is on only if the stored value parses as a boolean true, case-insensitively. A
        // missing or malformed value reads as false: "True" gives true, "yes" gives false.
        var isDmz = bool.TryParse(await node.GetConfigurationAsync(ConfigurationKey.DemilitarizedZoneEnabled),
            out var enabled) && enabled;
        return Ok(new GenericResponse<bool>(isDmz));
    }

    [HttpGet("are_images_available")]
    public async Task<ActionResult<GenericResponse<bool>>> AreImagesAvailable(IClusterNode node)
    {
        // Every container service's image must be present; a node without services has none
        // missing.
        await foreach (var service in node.ServiceManager.GetServicesAsync(HttpContext.RequestAborted))
        {
            // Returns false at the first missing image; services that are not containers are
            // skipped.
            if (service.Configuration is DockerContainer container &&
                !await node.ServiceManager.IsImageAvailableAsync(container.Image, HttpContext.RequestAborted))
                return Ok(new GenericResponse<bool>(false));
        }

        return Ok(new GenericResponse<bool>(true));
    }
}
