using System.Security.Cryptography;
using System.Text;

namespace AppleHost.Helpers;

/// <summary>
/// Name-based UUID version 5 (RFC 4122 §4.3, SHA-1): the same namespace and name always give the same id.
/// </summary>
public static class UUIDv5
{
    /// <summary>
    /// Namespace of the ids derived from user names on this host.
    /// </summary>
    public static readonly Guid Namespace = new("f6b18987-1704-42c4-a71c-0e36644c1d6a");

    public static Guid Create(Guid namespaceId, string name)
    {
        var nameBytes = Encoding.UTF8.GetBytes(name);
        var data = namespaceId.ToByteArray(bigEndian: true).Concat(nameBytes).ToArray();
        var hash = SHA1.HashData(data)[..16];
        hash[6] = (byte)((hash[6] & 0x0F) | 0x50);
        hash[8] = (byte)((hash[8] & 0x3F) | 0x80);
        return new Guid(hash, bigEndian: true);
    }
}
