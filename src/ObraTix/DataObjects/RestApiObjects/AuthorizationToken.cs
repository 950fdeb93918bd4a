using System.Text.Json.Serialization;

namespace ObraTix.DataObjects.RestApiObjects
{
    /// <summary>
    /// Represents the response from the register and login endpoints.
    /// </summary>
    public class AuthorizationToken
    {
        [JsonPropertyName("userId")]
        public Guid UserId { get; set; }

        [JsonPropertyName("accessToken")]
        public string AccessToken { get; set; } = null!;
    }
}
