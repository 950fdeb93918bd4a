/*
 * Holds a refresh token value and its expiration time as a long.
 */
namespace GallaVio.DataTransferObjects
{
    public class RefreshTokenInfoDTO
    {
        public string Value { get; set; } = null!;

        public long ExpirationTime { get; set; }
    }
}
