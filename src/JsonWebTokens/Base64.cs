namespace JsonWebTokens;

public static class Base64
{
    public static string Encode(byte[] data)
    {
        var base64 = Convert.ToBase64String(data);
        var base64UrlSafe = base64
            .Replace("+", "-")
            .Replace("/", "_")
            .TrimEnd('=');  // remove trailing '=' padding as the JWT is not safe with this character (RFC 7515)
        return base64UrlSafe;
    }

    public static byte[] Decode(string data)
    {
        // Undoes the URL-safe substitutions made by Encode before standard decoding.
        var base64 = data
            .Replace("-", "+")
            .Replace("_", "/");

        // add padding if needed
        switch (base64.Length % 4)
        {
            // Length 22 gets "==" to reach 24; a remainder of 1 is left for FromBase64String to
            // reject.
            case 2: base64 += "=="; break;
            case 3: base64 += "="; break;
        }

        return Convert.FromBase64String(base64);
    }
}
