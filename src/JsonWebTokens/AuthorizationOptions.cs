/*
 * Holds the signing key bytes and token lifetime, and also exposes the key as a UTF-8 string.
 */
using System.Text;

namespace JsonWebTokens;

public class AuthorizationOptions : IAuthorizationOptions
{
    public byte[] SigningKey { get; set; }
    public int Expiration { get; set; }

    public string SigningKeySecret {
        // A null key reads as null, and assigning null clears the key.
        get { return SigningKey is null ? null : Encoding.UTF8.GetString(SigningKey); }
        set { SigningKey = value is not null ? Encoding.UTF8.GetBytes(value) : null; }
    }
}
