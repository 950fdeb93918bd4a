/*
 * Pairs an authentication session Guid with a URL string.
 */
using System;

namespace GallaVio.DataTransferObjects.Git
{
    public sealed class InitializeAuthenticationResponseDto
    {
        public Guid Id { get; set; }
        public string Url { get; set; } = null!;
    }
}
