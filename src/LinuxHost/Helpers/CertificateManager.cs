/*
 * Issues RSA certificates with .NET's CertificateRequest: a self-signed CA, server certificates
 * signed by it, and a PKCS#12 export of a server certificate together with the CA. The CA result
 * keeps the certificate object and both PEM texts, so it can be saved and later reloaded with
 * LoadCAFromPemFiles. Signing a server certificate requires the CA certificate to carry its
 * private key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace LinuxHost.Helpers;

/// <summary>
/// Creates the node's internal certificate authority and the server certificates it signs.
/// </summary>
public static class CertificateManager
{
    public class CACertificateResult
    {
        public required X509Certificate2 Certificate { get; init; }

        public required string CertificatePem { get; init; }

        public required string PrivateKeyPem { get; init; }
    }

    public static CACertificateResult GenerateCACertificate(string commonName, int keyBits = 4096, int years = 10)
    {
        using var key = RSA.Create(keyBits);
        var request = new CertificateRequest($"CN={commonName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Marks the certificate as a CA with no path-length limit, in a critical extension; key
        // usage allows signing certificates and CRLs.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign | X509KeyUsageFlags.DigitalSignature, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));

        // Validity starts one day back so that clocks running slightly behind still accept it.
        // With years 10 it ends ten years from now.
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(years));

        return new CACertificateResult
        {
            Certificate = certificate,
            CertificatePem = certificate.ExportCertificatePem(),
            PrivateKeyPem = key.ExportPkcs8PrivateKeyPem()
        };
    }

    public static CACertificateResult LoadCAFromPemFiles(string certificatePath, string keyPath)
    {
        return new CACertificateResult
        {
            Certificate = X509Certificate2.CreateFromPemFile(certificatePath, keyPath),
            CertificatePem = File.ReadAllText(certificatePath),
            PrivateKeyPem = File.ReadAllText(keyPath)
        };
    }

    /// <summary>
    /// Issues a server certificate for <paramref name="commonName"/> and <paramref name="alternativeName"/>,
    /// signed by the CA and holding its own private key; it never outlives the CA.
    /// </summary>
    public static X509Certificate2 GenerateServerCertificate(string commonName, string alternativeName,
        CACertificateResult certificateAuthority, int keyBits = 2048, int years = 1)
    {
        using var key = RSA.Create(keyBits);
        var request = new CertificateRequest($"CN={commonName}", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var alternativeNames = new SubjectAlternativeNameBuilder();
        // The common name is also added as a DNS alternative name, since clients match host names
        // against the SAN list.
        alternativeNames.AddDnsName(commonName);
        alternativeNames.AddDnsName(alternativeName);
        request.CertificateExtensions.Add(alternativeNames.Build());
        // A leaf certificate: basic constraints mark it as not a CA, and the extension is
        // critical.
        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
            new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

        // Expiry is capped at the CA's NotAfter. For example, a one-year request against a CA with
        // three months left ends when the CA does.
        var notAfter = DateTimeOffset.UtcNow.AddYears(years);
        if (notAfter > certificateAuthority.Certificate.NotAfter)
            notAfter = certificateAuthority.Certificate.NotAfter;

        // Uses a random 16-byte serial number. The signed certificate has no private key, and this
        // copy is disposed once the keyed copy is made.
        using var certificate = request.Create(certificateAuthority.Certificate, DateTimeOffset.UtcNow.AddDays(-1),
            notAfter, RandomNumberGenerator.GetBytes(16));

        // CopyWithPrivateKey returns a new certificate holding the key, which a TLS server needs.
        return certificate.CopyWithPrivateKey(key);
    }

    /// <summary>
    /// PKCS#12 holding the server certificate with its key, followed by the CA certificate without its key.
    /// </summary>
    public static byte[] ExportToPfxWithChain(X509Certificate2 certificate, CACertificateResult certificateAuthority,
        string password)
    {
        // The CA is reloaded from its raw bytes, so the collection holds it without its private
        // key.
        var collection = new X509Certificate2Collection
        {
            certificate,
            X509CertificateLoader.LoadCertificate(certificateAuthority.Certificate.RawData)
        };

        // password encrypts the PKCS#12 output.
        return collection.Export(X509ContentType.Pkcs12, password)!;
    }

    public static void SavePfxToFile(byte[] pfx, string path)
    {
        File.WriteAllBytes(path, pfx);
    }
}
