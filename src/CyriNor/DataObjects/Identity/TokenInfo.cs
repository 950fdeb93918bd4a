/*
 * Response body carrying the access token, empty when unset.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Identity;

public class TokenInfo
{
    [JsonPropertyName("accessToken")]
    public string AccessToken { get; set; } = string.Empty;
}
