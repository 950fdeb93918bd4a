using System.Security.Cryptography;
using System.Text.Json;

namespace JsonWebTokens;

public static class JwtSecurity
{
    // creates a json web token according to the rules of RFC 7519
    public static string SignToken(JwtHeader jwtHeader, JwtPayload jwtPayload, IAuthorizationOptions options)
    {
        ArgumentNullException.ThrowIfNull(jwtHeader, nameof(jwtHeader));
        ArgumentNullException.ThrowIfNull(jwtPayload, nameof(jwtPayload));
        ArgumentNullException.ThrowIfNull(options, nameof(options));
        ArgumentNullException.ThrowIfNull(options.SigningKey);
        ArgumentOutOfRangeException.ThrowIfLessThan(options.Expiration, 1, nameof(options.Expiration));
        // HMAC-SHA256 keys shorter than 32 bytes (256 bits) are refused.
        ArgumentOutOfRangeException.ThrowIfLessThan(options.SigningKey.Length, 32, nameof(options.SigningKey));

        // override expiration headers so the client is unable to handcraft them -
        // the client can behave however it wants, expiration time is up to the server
        jwtPayload.ExpiresAt = DateTime.UtcNow.AddMinutes(options.Expiration);
        // These changes land on the caller's payload. Each line reads UtcNow separately, so iat
        // and nbf can differ by a fraction.
        jwtPayload.IssuedAt = DateTime.UtcNow;
        jwtPayload.NotBefore = DateTime.UtcNow;

        // encode header and payload to base64
        var encodedHeader = encodeObject(jwtHeader);
        // Serialized after the time claims are set, so the signature covers them.
        var encodedPayload = encodeObject(jwtPayload);

        // construct header.payload string
        var headerDotPayload = encodedHeader + '.' + encodedPayload;

        // sign header.payload with the signing key
        byte[] headerDotPayloadSignature;
        using (var hmac = new HMACSHA256(options.SigningKey))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(headerDotPayload);
            headerDotPayloadSignature = hmac.ComputeHash(bytes);
        }

        // base64 encode the resulting signature
        var encodedHeaderDotPayloadSignature = Base64.Encode(headerDotPayloadSignature);

        // return 3 base64 encoded parts (header, payload & signature) separated by periods
        return headerDotPayload + '.' + encodedHeaderDotPayloadSignature;
    }

    private static string encodeObject(object obj)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(obj));
        return encodeBytes(bytes);
    }

    private static string encodeBytes(byte[] bytes)
    {
        return Base64.Encode(bytes);
    }

    // checks the signature of token and returns the full payload
    // throws an exception if the token is expired or the signature is invalid
    public static Dictionary<string, JsonElement> VerifyToken(string token, byte[] key)
    {
        ArgumentNullException.ThrowIfNull(token, nameof(token));
        ArgumentNullException.ThrowIfNull(key, nameof(key));

        // split the token into header, payload and signature
        var parts = token.Split('.');
        // Requires exactly two dots. Empty parts still pass here.
        if (parts.Length != 3) throw new ArgumentException("Invalid token format", nameof(token));

        var header = parts[0];
        var payload = parts[1];
        // Malformed Base64 throws FormatException before any signature check.
        var signature = Base64.Decode(parts[2]);

        // sign header.payload
        var headerDotPayload = header + '.' + payload;

        // Recomputes over the segments exactly as received. The header's alg is never read, and
        // HS256 is always used.
        using (var hmac = new HMACSHA256(key))
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(headerDotPayload);
            // FixedTimeEquals below takes time unrelated to where bytes differ. A signature of the
            // wrong length fails.
            var computedSignature = hmac.ComputeHash(bytes);

            // verify the signature
            if (!CryptographicOperations.FixedTimeEquals(signature, computedSignature))
                throw new InvalidOperationException("Invalid token signature");
        }

        // decode the payload
        var decodedPayload = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
            System.Text.Encoding.UTF8.GetString(Base64.Decode(payload)))
                ?? throw new InvalidOperationException("Invalid token payload");

        // check if expired
        if (decodedPayload.TryGetValue("exp", out var expValue))
        {
            // GetInt64 throws if exp is not an integral number. A token without exp passes this
            // step.
            var exp = DateTimeOffset.FromUnixTimeSeconds(expValue.GetInt64());
            // Compared in UTC. A token stays valid up to the exact second exp names.
            if (exp.UtcDateTime < DateTime.UtcNow)
                throw new InvalidOperationException("Token has expired");
        }

        return decodedPayload;
    }
}
