/*
 * Proxies tape library commands to a fixed local HTTP service and turns its plain-text reply into
 * an ETapeFilesystemState. The three actions differ only in the upstream path, and forwardAsync
 * does the request, the parsing and the error handling. Every outcome, failures included, is
 * returned as a GenericResponse rather than as an HTTP error status.
 */
using HostDefinition.Cluster;
using Microsoft.AspNetCore.Mvc;
using CyriNor.DataObjects.Shared;
using CyriNor.DataObjects.Tape;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/tape")]
public class TapeController
{
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// Shared by all requests. Relative paths are resolved against it, and the trailing slash keeps
    /// a path such as "status" appended to it instead of replacing its last segment.
    /// </summary>
    private static readonly Uri _tapeBaseUri = new Uri("http://127.0.0.1:8080/");
    
    public TapeController(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    [HttpGet("status")]
    public async Task<ActionResult<GenericResponse<ETapeFilesystemState>>> GetLibraryState(IClusterNode node)
    {
        return await forwardAsync(HttpMethod.Get, "status");
    }
    
    [HttpPost("load")]
    public async Task<ActionResult<GenericResponse<ETapeFilesystemState>>> LoadLibrary(IClusterNode node)
    {
        return await forwardAsync(HttpMethod.Get, "load");
    }

    [HttpPost("unload")]
    public async Task<ActionResult<GenericResponse<ETapeFilesystemState>>> UnloadLibrary(IClusterNode node)
    {
        return await forwardAsync(HttpMethod.Get, "unload");
    }

    private async Task<ActionResult<GenericResponse<ETapeFilesystemState>>> forwardAsync(HttpMethod method, string path,
        CancellationToken cancellationToken = default)
    {
        try
        {
            var httpClient = _httpClientFactory.CreateClient();
            // Disposing the request and the response frees the connection, while the client from
            // the factory is not disposed here.
            using var request = new HttpRequestMessage(method, new Uri(_tapeBaseUri, path));
            using var response = await httpClient.SendAsync(request, cancellationToken);
            var result = await response.Content.ReadAsStringAsync(cancellationToken);

            // For a non-success status, the upstream body is passed through as the error text.
            if (!response.IsSuccessStatusCode)
            {
                return new GenericResponse<ETapeFilesystemState>()
                {
                    IsSuccess = false,
                    Error = result,
                };
            }

            // The body must parse as an enum member. Enum.TryParse is case-sensitive here and also
            // accepts numeric strings, and anything else is reported as a failure with the raw
            // body as Error.
            return !Enum.TryParse<ETapeFilesystemState>(result, out var state) 
                ? new GenericResponse<ETapeFilesystemState>() 
                {
                    IsSuccess = false, 
                    Error = result,
                }
                : new GenericResponse<ETapeFilesystemState>()
                {
                    IsSuccess = true,
                    Result = state
                };

        }
        catch (Exception exception)
        {
            // Connection failures and cancellation end up here and are reported by their exception
            // message.
            return new GenericResponse<ETapeFilesystemState>()
            {
                IsSuccess = false,
                Error = exception.Message,
            };
        }
    }
}
