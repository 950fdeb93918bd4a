/*
 * Exposes the node's service manager over HTTP. The list endpoint streams each service as it
 * arrives, and the start and stop endpoints pass the GUID from the route to the manager. Every
 * call passes the request-aborted token, so a client that disconnects cancels the pending work.
 */
using HostDefinition.Cluster;
using HostDefinition.Services;
using Microsoft.AspNetCore.Mvc;
using CyriNor.DataObjects.Shared;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/service")]
public class ServiceController : ControllerBase
{
    [HttpGet]
    public async IAsyncEnumerable<object> ListServices(IClusterNode node)
    {
        await foreach (var service in node.ServiceManager.GetServicesAsync(HttpContext.RequestAborted))
        {
            // The anonymous projection keeps all other service members out of the JSON, so only
            // Id, Name and Type reach the client.
            yield return new
            {
                service.Id,
                service.Name,
                service.Type
            };
        }
    }
    
    [HttpPost("{id:guid}/start")]
    public async Task<ActionResult<GenericResponse>> StartService(IClusterNode node, Guid id)
    {
        await node.ServiceManager.StartServiceAsync(id, HttpContext.RequestAborted);
        return Ok(new GenericResponse { IsSuccess = true });
    }
    
    [HttpPost("{id:guid}/stop")]
    public async Task<ActionResult<GenericResponse>> StopService(IClusterNode node, Guid id)
    {
        await node.ServiceManager.StopServiceAsync(id, HttpContext.RequestAborted);
        return Ok(new GenericResponse { IsSuccess = true });
    }
}
