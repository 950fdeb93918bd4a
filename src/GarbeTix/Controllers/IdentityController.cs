/*
 * Exposes HTTP endpoints under api/v1/identity that forward each call to the injected
 * IAuthenticationService and wrap its result in a GenericResponse envelope. Each call passes
 * HttpContext.RequestAborted, so a client that disconnects cancels the service work. The
 * registration-availability, login and registration actions share one error mapping.
 * ProviderNotFoundException becomes a 400 and AuthenticationException becomes a 404, each carrying
 * the exception message in Error with IsSuccess set to false. Any other exception is not caught
 * here and propagates out of the action.
 */
using CyriNor.DataObjects.Identity;
using CyriNor.DataObjects.Shared;
using GarbeTix.Services;
using GarbeTix.Exceptions;

using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace GarbeTix.Controllers;

[ApiController]
[Route("api/v1/identity")]
[Produces("application/json")]
public class IdentityController : ControllerBase
{
    /// <summary>
    /// Every action uses this service; the constructor guarantees it is non-null.
    /// </summary>
    private readonly IAuthenticationService _authenticationService;
    
    public IdentityController(IAuthenticationService authenticationService)
    {
        // Failing at construction keeps every action free of null checks on the service.
        ArgumentNullException.ThrowIfNull(authenticationService, nameof(authenticationService));
        _authenticationService = authenticationService;
    }

    [HttpGet("available")]
    [ProducesResponseType(typeof(GenericResponse<IEnumerable<EIdProvider>>), StatusCodes.Status200OK)]
    public async Task<ActionResult<GenericResponse<IEnumerable<EIdProvider>>>> GetAvailableIdentityProviders()
    {
        // No try/catch here, so any exception from listing providers leaves the action unhandled
        // by this controller.
        var availableProviders = await _authenticationService.GetAvailableProvidersAsync(HttpContext.RequestAborted);
        return Ok(new GenericResponse<IEnumerable<EIdProvider>>(availableProviders));
    }

    [HttpGet("{providerType}/is_registration_available")]
    [ProducesResponseType(typeof(GenericResponse<bool>), StatusCodes.Status200OK)]
    public async Task<ActionResult<GenericResponse<bool>>> IsRegistrationAvailable(
        EIdProvider providerType)
    {
        try
        {
            // providerType is bound from the route segment as an EIdProvider value before the
            // service is asked about it.
            var isAvailable = await _authenticationService.IsRegistrationAvailableAsync(providerType, HttpContext.RequestAborted);
            return Ok(new GenericResponse<bool>(isAvailable));
        }
        catch (ProviderNotFoundException ex)
        {
            // An unknown provider is treated as a client error, so it returns 400 rather than 404.
            return BadRequest(new GenericResponse<TokenInfo> { Error = ex.Message, IsSuccess = false });
        }
        catch (AuthenticationException ex)
        {
            // Authentication failures here map to 404 with the exception message passed through to
            // the caller.
            return NotFound(new GenericResponse { Error = ex.Message, IsSuccess = false });
        }
    }
    
    [HttpPost("login")]
    [ProducesResponseType(typeof(GenericResponse<TokenInfo>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericResponse<TokenInfo>>> AuthenticateUser([FromBody] LoginRequest request)
    {
        try
        {
            // The request body is passed to the service as received; this action does not validate
            // it.
            var loginResponse = await _authenticationService.AuthenticateUserAsync(request, HttpContext.RequestAborted);
            return Ok(new GenericResponse<TokenInfo>(loginResponse));        
        }
        catch (ProviderNotFoundException ex)
        {
            return BadRequest(new GenericResponse<TokenInfo> { Error = ex.Message, IsSuccess = false });
        }
        catch (AuthenticationException ex)
        {
            return NotFound(new GenericResponse { Error = ex.Message, IsSuccess = false });
        }
    }
    
    [HttpPost("register")]
    [ProducesResponseType(typeof(GenericResponse<TokenInfo>), StatusCodes.Status200OK)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status400BadRequest)]
    [ProducesResponseType(typeof(GenericResponse), StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GenericResponse<TokenInfo>>> RegisterUser([FromBody] RegistrationRequest request)
    {
        try
        {
            // On success the registration returns token info, the same payload shape as a login,
            // so a client can proceed directly with the token.
            var tokenInfo = await _authenticationService.RegisterUserAsync(request, HttpContext.RequestAborted);
            return Ok(new GenericResponse<TokenInfo>(tokenInfo));
        }
        catch (ProviderNotFoundException ex)
        {
            return BadRequest(new GenericResponse<TokenInfo> { Error = ex.Message, IsSuccess = false });
        }
        catch (AuthenticationException ex)
        {
            return NotFound(new GenericResponse { Error = ex.Message, IsSuccess = false });
        }
    }
}
