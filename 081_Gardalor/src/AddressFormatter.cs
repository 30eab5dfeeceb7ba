/// <summary>
/// The address a client connection is known by: its host and port as "host:port"; the names of the version fields
/// the server's XML queries answer with (element names of the answer, snake case as the queries' other fields).
/// </summary>
public static class AddressFormatter
{
    public const string SdkVersionField = "sdk_version";
    public const string SdkProtocolVersionField = "sdk_protocol_version";
    public const string WindowsVersionField = "windows_version";
    public const string DataBaseFormatVersion = "database_format_version";
    public const string HttpClientVersion = "http_client_version";
    public const string SupportedBrirarelVersion = "supported_brirarel_version";

    public static string Format(string host, int port)
    {
        return host + ":" + port;
    }

    /// <summary>The length prefix of a piece of data: the count's four bytes.</summary>
    public static byte[] GetBytes(int count)
    {
        return System.BitConverter.GetBytes(count);
    }
}
