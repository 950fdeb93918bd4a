/*
 * Tests JWT signing and verification. A token signed with the options' key verifies and returns
 * its claims with exp in the future. A changed payload, or an exp already past under a valid
 * signature, makes VerifyToken throw InvalidOperationException.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JsonWebTokens;
using Xunit;

namespace Libraries.Tests;

public class JwtSecurityTests
{
    private readonly AuthorizationOptions _options = new() { SigningKeySecret = "a-signing-key-of-at-least-32-bytes!", Expiration = 5 };

    /// <summary>
    /// Every test starts from a freshly signed token carrying the same two custom claims.
    /// </summary>
    private string sign() => JwtSecurity.SignToken(new JwtHeader(), new JwtPayload { ["sub"] = "alice", ["role"] = "admin" }, _options);

    [Fact]
    public void SignedTokenVerifiesAndGivesBackItsClaims()
    {
        var claims = JwtSecurity.VerifyToken(sign(), _options.SigningKey);

        Assert.Equal("alice", claims["sub"].GetString());
        Assert.Equal("admin", claims["role"].GetString());
        // exp is in Unix seconds, so it is compared against now in the same unit.
        Assert.True(claims["exp"].GetInt64() > DateTimeOffset.UtcNow.ToUnixTimeSeconds());
    }

    [Fact]
    public void TamperedTokenIsRefused()
    {
        // The token splits into header, payload and signature; only the payload is changed below,
        // so the old signature no longer matches.
        var parts = sign().Split('.');
        var claims = JsonSerializer.Deserialize<Dictionary<string, object>>(Base64.Decode(parts[1]))!;
        claims["role"] = "owner";
        var tampered = $"{parts[0]}.{Base64.Encode(JsonSerializer.SerializeToUtf8Bytes(claims))}.{parts[2]}";

        Assert.Throws<InvalidOperationException>(() => JwtSecurity.VerifyToken(tampered, _options.SigningKey));
    }

    [Fact]
    public void ExpiredTokenIsRefused()
    {
        // SignToken always sets exp ahead, so the expired token is signed here with the same key.
        var headerDotPayload = sign().Split('.')[0] + "." + Base64.Encode(JsonSerializer.SerializeToUtf8Bytes(
            new { sub = "alice", exp = DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeSeconds() }));
        // HMAC-SHA256 over header.payload with the same key gives a valid signature, leaving
        // expiry as the only reason to refuse the token.
        var signature = HMACSHA256.HashData(_options.SigningKey, Encoding.UTF8.GetBytes(headerDotPayload));

        var error = Assert.Throws<InvalidOperationException>(() =>
            JwtSecurity.VerifyToken(headerDotPayload + "." + Base64.Encode(signature), _options.SigningKey));
        // The message pins that the token was refused for expiry and not for its signature.
        Assert.Equal("Token has expired", error.Message);
    }
}
