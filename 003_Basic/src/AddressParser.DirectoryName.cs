using System.IO;

public static partial class AddressParser
{
    /// <summary>
    /// A camera address as one folder name (006's FtpStorageClient keeps each camera's downloads under it): every
    /// character a file name may not hold, and ':' (port, IPv6), becomes '_', e.g. "10.0.0.5:2121" -> "10.0.0.5_2121".
    /// </summary>
    public static string ToDirectoryName(string address)
    {
        var chars = address.ToCharArray();
        var invalid = Path.GetInvalidFileNameChars();
        for (var i = 0; i < chars.Length; i++)
        {
            if (chars[i] == ':' || System.Array.IndexOf(invalid, chars[i]) >= 0)
                chars[i] = '_';
        }
        return new string(chars);
    }
}
