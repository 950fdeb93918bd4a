/*
 * Pairs the authorization flow's Guid id with a URL string.
 */
using System;

namespace GallaVio.DataTransferObjects.Sso;

public sealed class BeginAuthorizationFlowResponse
{
    public Guid Id { get; set; }
    public string Url { get; set; } = null!;
}
