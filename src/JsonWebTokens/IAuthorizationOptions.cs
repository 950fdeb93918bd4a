using System.Text;

namespace JsonWebTokens;

public interface IAuthorizationOptions
{
    byte[] SigningKey { get; set; } // a secret to sign the JWT, like a password
    /// <summary>
    /// SignToken rejects values below 1.
    /// </summary>
    int Expiration { get; set; } // in minutes

    /// <summary>
    /// Default body, used only when the implementing class declares no matching SigningKeySecret.
    /// </summary>
    public string SigningKeySecret
    {
        // helper property to reference the secret directly
        get { return SigningKey is null ? null : Encoding.UTF8.GetString(SigningKey); }
        set { SigningKey = value is not null ? Encoding.UTF8.GetBytes(value) : null; }
    }
}
