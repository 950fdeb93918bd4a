/*
 * Registration body with the same JSON fields as a login: provider, username and password, with
 * strings defaulting to empty.
 */
using System.Text.Json.Serialization;

namespace CyriNor.DataObjects.Identity;

public class RegistrationRequest
{
    [JsonPropertyName("provider")]
    public EIdProvider Provider { get; set; }

    [JsonPropertyName("username")]
    public string Username { get; set; } = string.Empty;

    [JsonPropertyName("password")]
    public string Password { get; set; } = string.Empty;
}
