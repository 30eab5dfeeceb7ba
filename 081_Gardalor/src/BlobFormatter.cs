using System.Text;

/// <summary>
/// The text form of binary data in the server's answers: an event's blob field in the HTTP API's event JSON.
/// </summary>
public static class BlobFormatter
{
    /// <summary>The bytes as upper-case hexadecimal digits, two a byte.</summary>
    public static string ToHex(byte[] bytes)
    {
        var hex = new StringBuilder(bytes.Length * 2);
        foreach (byte b in bytes)
            hex.Append(b.ToString("X2"));
        return hex.ToString();
    }

    /// <summary>The text base64 carries (UTF-8): a domain user's password as a web-socket client sends it.</summary>
    public static string DecodeBase64(string text)
    {
        return Encoding.UTF8.GetString(System.Convert.FromBase64String(text));
    }
}
