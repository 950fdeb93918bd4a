using System.Text.Json.Serialization;

namespace GallaVio.DataTransferObjects
{
    /// <summary>
    /// The signed-in user part of an activation reply: the tokens that authorize further calls.
    /// </summary>
    public class AuthInfoDTO
    {
        [JsonPropertyName("tokens")]
        public AuthTokensDTO Tokens { get; set; } = null!;
    }
}
