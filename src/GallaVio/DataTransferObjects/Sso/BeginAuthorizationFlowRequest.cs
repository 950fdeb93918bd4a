/*
 * Asks to begin an authorization flow for a licence key with a redirect URL.
 */
namespace GallaVio.DataTransferObjects.Sso;

public sealed class BeginAuthorizationFlowRequest
{
    public string LicenceKey { get; set; } = null!;
    public string RedirectUrl { get; set; } = null!;
}
