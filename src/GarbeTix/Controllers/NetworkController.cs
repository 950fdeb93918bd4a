/*
 * Exposes HTTP endpoints under api/v1/network that read and change the network setup of the
 * IClusterNode passed as a parameter to each action. Reads go through the node's NetworkManager,
 * and host device objects are mapped to NetworkAdapter data objects for responses. A device edit
 * is applied through UpdateNetworkDeviceAsync. Separate commit, rollback and save endpoints then
 * forward to the matching NetworkManager call, so callers control when pending changes are
 * finalised or discarded. The tester endpoint stores an IPv4 address under the node's
 * PingTestAddress setting and refreshes node status before replying.
 */
using Microsoft.AspNetCore.Mvc;

using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.Network;
using GarbeTix.Helpers;
using Microsoft.AspNetCore.Http;
using System.Net;
using HostDefinition.Networking;
using HostDefinition.Cluster;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/network")]
public class NetworkController : ControllerBase
{
    [HttpGet("status")]
    [ProducesResponseType(typeof(GenericResponse<ENetworkAccessStatus>), StatusCodes.Status200OK)]
    public ActionResult<GenericResponse<ENetworkAccessStatus>> GetNetworkStatus(IClusterNode node)
    {
        // The node's status is translated to the API enum by the ToNetworkAccessStatus helper; no
        // network calls are made here.
        return new GenericResponse<ENetworkAccessStatus>(
            node.Status.ToNetworkAccessStatus());
    }

    [HttpGet("ips")]
    [ProducesResponseType(typeof(GenericResponse<string[]>), StatusCodes.Status200OK)]
    public async Task<ActionResult<GenericResponse<string[]>>> GetIpAddresses(IClusterNode node)
    {
        var ips = new List<string>();
        var networkDevices = await node.NetworkManager.GetNetworkDevicesAsync(HttpContext.RequestAborted);

        foreach (var device in networkDevices)
        {
            // Get all IPv4 addresses from this network device
            if (device?.Configuration?.Addresses != null)
            {
                // Only InterNetwork (IPv4) addresses pass the filter, so a device with only IPv6
                // addresses contributes nothing.
                var deviceIps = device.Configuration.Addresses
                    .Select(a => a.Address)
                    .Where(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    .Select(ip => ip.ToString())
                    .ToArray();

                if (deviceIps.Length > 0)
                {
                    ips.AddRange(deviceIps);
                }
            }
        }

        return new GenericResponse<string[]>(ips.ToArray());
    }

    [HttpPost("tester")]
    public async Task<ActionResult<GenericResponse<string>>> SetTestEndpointAddress(IClusterNode node, [FromBody] string address)
    {
        // A null or blank body throws ArgumentException instead of returning the 400 response used
        // for malformed addresses.
        ArgumentException.ThrowIfNullOrWhiteSpace(address, nameof(address));
        
        // check if valid IP address
        if (!IPAddress.TryParse(address, out var ip) || ip.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
        {
            // IPv6 input such as "::1" parses successfully but is rejected here along with
            // unparseable text.
            return BadRequest(new GenericResponse
            {
                Error = "Invalid IP address",
                IsSuccess = false
            });
        }
        
        // set test endpoint address
        await node.SetConfigurationAsync(ConfigurationKey.PingTestAddress, ip.ToString());
        // The refresh runs after the setting is stored, so the status it computes uses the new
        // test address.
        await node.RefreshNodeStatusAsync();
        
        // The response echoes the parsed address's string form rather than the raw request text.
        return new GenericResponse<string>(ip.ToString());
    }

    [HttpGet("devices")]
    [ProducesResponseType(typeof(GenericResponse<IEnumerable<NetworkAdapter>>), StatusCodes.Status200OK)]
    public async Task<ActionResult<GenericResponse<IEnumerable<NetworkAdapter>>>> ListNetworkDevices(IClusterNode node)
    {
        IEnumerable<HostDefinition.Networking.NetworkDevice> devices = await node.NetworkManager.GetNetworkDevicesAsync();
        // Devices whose mapping returns null are dropped, which is why the result is marked
        // non-null with ! at the return.
        var networkDevices = devices.Select(device => device.ToNetworkAdapter())
                                    .Where(device => device != null)
                                    .ToArray();
        
        return new GenericResponse<IEnumerable<NetworkAdapter>>(networkDevices!);
    }

    [HttpGet("device/{id:guid}")]
    [ProducesResponseType(typeof(GenericResponse<NetworkAdapter>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericResponse<NetworkAdapter>>> GetNetworkDevice(IClusterNode node, Guid id)
    {
        // An unknown id yields null from the manager, which this action turns into a 404.
        var device = await node.NetworkManager.GetNetworkDeviceAsync(id);

        if (device == null)
        {
            return NotFound(new GenericResponse { 
                Error = "Device not found", 
                IsSuccess = false 
            });
        }

        return new GenericResponse<NetworkAdapter>(device.ToNetworkAdapter());
    }

    [HttpPut("device/{id:guid}")]
    [ProducesResponseType(typeof(GenericResponse<NetworkAdapter>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericResponse<NetworkAdapter>>> UpdateNetworkDevice(
            IClusterNode node,
            Guid id, 
            [FromBody] NetworkAdapter adapter)
    {
        // A missing body throws rather than producing a 400 response.
        ArgumentNullException.ThrowIfNull(adapter, nameof(adapter));
        
        var device = await node.NetworkManager.GetNetworkDeviceAsync(id);
        
        if (device == null)
        {
            return NotFound(new GenericResponse { 
                Error = "Device not found", 
                IsSuccess = false 
            });
        }

        // Declared outside the try so the updated device can be mapped for the response after the
        // catch.
        HostDefinition.Networking.NetworkDevice updatedDevice;
        try
        {
            // Any exception from applying the adapter or from the manager's update is returned as
            // a 400 with its message.
            updatedDevice = adapter.UpdateDevice(device);
            await node.NetworkManager.UpdateNetworkDeviceAsync(updatedDevice);
        }
        catch (Exception ex)
        {
            return BadRequest(new GenericResponse { 
                Error = ex.Message, 
                IsSuccess = false 
            });
        }

        // The response maps the device object that was sent to the manager; it is not read back
        // from the node afterwards.
        return new GenericResponse<NetworkAdapter>(updatedDevice.ToNetworkAdapter());
    }

    [HttpPost("commit")]
    public async Task<ActionResult<GenericResponse<object>>> CommitChanges(IClusterNode node)
    {
        // Finalises pending device changes through the manager and returns an empty object on
        // success.
        await node.NetworkManager.CommitAsync();
        return Ok(new GenericResponse<object>(new { }));
    }

    [HttpPost("rollback")]
    public async Task<ActionResult<GenericResponse<object>>> RollbackChanges(IClusterNode node)
    {
        // Discards pending changes through the manager; like commit and save, it returns an empty
        // object.
        await node.NetworkManager.RollbackAsync();
        return Ok(new GenericResponse<object>(new { }));
    }

    [HttpPost("save")]
    public async Task<ActionResult<GenericResponse<object>>> SaveChanges(IClusterNode node)
    {
        // Persists the configuration through the manager; exceptions are not caught and propagate
        // out of the action.
        await node.NetworkManager.SaveAsync();
        return Ok(new GenericResponse<object>(new { }));
    }
}
