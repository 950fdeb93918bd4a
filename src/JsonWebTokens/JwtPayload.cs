namespace JsonWebTokens;

// represents the payload of the JWT
// example Authorization Server
// {
//     "iss": "https://auth.example/",
//     "sub": "123e4567-e89b-12d3-a456-426655440000",
//     "aud": "AudienceService",
//     "exp": 1712326505,
//     "nbf": 1712326505,
//     "iat": 1712326505,
//     "jti": "123e4567-e89b-12d3-a456-426655440001"
// }
//
// or Resource Server
// {
//   "Type": "UserTeamsResponse",
//   "SourceService": "TeamsService",
//   "Content": [
//     {
//       "Id": "01234567-89ab-cdef-0123-456789abcdef",
//       "UserId": "6d28412f-e9d1-4303-92fc-e61e918b0cae",
//       "TeamId": "741e3bc1-738b-4eb1-8851-fd1edc0c75c9",
//       "Role": "User"
//     }
//   ],
//   "Timestamp": "2023-10-01T12:00:00Z",
//   "CorrelationId": "87654321-4321-4321-4321-abcdef123456",
//   "iat": 1511000021
// }
//
public class JwtPayload : Dictionary<string, object?>
{
    // lookup the 'nbf' value in the payload
    // if 'nbf' does not exist or cannot be parsed return the smallest value possible
    public DateTime NotBefore
    {
        get
        {
            // Only a long counts. An int or a JsonElement stored under "nbf" reads as MinValue;
            // the setter always stores long.
            if (!TryGetValue("nbf", out var value))
                return DateTime.MinValue;
            else if (value is long v)
                return DateTime.UnixEpoch.AddSeconds(v);
            else
                return DateTime.MinValue;
        }
        // A Local or Unspecified DateTime is shifted by the machine's offset, so pass UTC values,
        // as SignToken does.
        set { this["nbf"] = new DateTimeOffset(value).ToUnixTimeSeconds(); }
    }

    // lookup the 'exp' value in the payload
    // if 'exp' does not exist or cannot be parsed return the largest value possible
    public DateTime ExpiresAt
    {
        get
        {
            if (!TryGetValue("exp", out var value))
                return DateTime.MaxValue;
            else if (value is long v)
                return DateTime.UnixEpoch.AddSeconds(v);
            else
                return DateTime.MaxValue;
        }
        // Stored as whole Unix seconds with sub-seconds dropped, so 00:01:00.9 UTC on 1970-01-01
        // becomes 60.
        set { this["exp"] = new DateTimeOffset(value).ToUnixTimeSeconds(); }
    }

    // lookup the 'iat' value in the payload
    // if 'iat' does not exist or cannot be parsed return null
    public DateTime? IssuedAt
    {
        get
        {
            if (!TryGetValue("iat", out var value))
                return null;
            else if (value is long v)
                return DateTime.UnixEpoch.AddSeconds(v);
            else
                return null;
        }
        set
        {
            // Null removes the claim instead of storing a JSON null.
            if (value is null)
                Remove("iat");
            else
                this["iat"] = new DateTimeOffset(value.Value).ToUnixTimeSeconds();
        }
    }
}
