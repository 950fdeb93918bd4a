/*
 * Reply for one authentication session id, with an attributes string and a Ready flag.
 */
using System;

namespace GallaVio.DataTransferObjects.Git
{
    public sealed class CheckAuthenticationStateResponseDto
    {
        public Guid Id { get; set; }
        public string Attributes { get; set; } = null!;
        public bool Ready { get; set; }
    }
}
