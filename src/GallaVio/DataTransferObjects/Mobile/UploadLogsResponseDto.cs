/*
 * Gives an authorization string and a target Uri for a log upload.
 */
using System;

namespace GallaVio.DataTransferObjects.Mobile;

public sealed class UploadLogsResponseDto
{
    public string AuthorizationString { get; set; } = null!;
    public Uri Target { get; set; } = null!;
}
