using System.Text.Json.Serialization;

namespace JsonWebTokens;

// alg field in the header of a JWT
public enum EJwtAlgorithm { HS256 }

// typ field in the header of a JWT
public enum EJwtType { JWT }

// represents the header of the JWT
// example { "alg": "HS256", "typ": "JWT" }
public class JwtHeader
{
    /// <summary>
    /// The converter writes the enum by name, e.g. "HS256", not as its numeric value.
    /// </summary>
    [JsonPropertyName("alg")] // serialize as in RFC 7515
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EJwtAlgorithm Algorithm { get; set; } = EJwtAlgorithm.HS256;

    /// <summary>
    /// Written as the string "JWT" for the same reason.
    /// </summary>
    [JsonPropertyName("typ")] // serialize as in RFC 7515
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EJwtType Type { get; set; } = EJwtType.JWT;
}
