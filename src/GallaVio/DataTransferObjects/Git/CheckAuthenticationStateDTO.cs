/*
 * Names an authentication session by its Guid, together with the licence key.
 */
using System;

namespace GallaVio.DataTransferObjects.Git
{
    public sealed class CheckAuthenticationStateDto
    {
        public Guid Id { get; set; }
        public string LicenceKey { get; set; } = null!;
    }
}
