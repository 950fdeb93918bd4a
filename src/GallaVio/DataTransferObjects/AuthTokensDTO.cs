using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// The tokens of a signed-in user; AccessToken is sent as the bearer token.
    /// </summary>
    public class AuthTokensDTO
    {
        [JsonPropertyName("accessToken")]
        public string AccessToken { get; set; } = null!;
    }
}
