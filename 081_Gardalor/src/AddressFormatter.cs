/// <summary>
/// The address a client connection is known by: its host and port as "host:port".
/// </summary>
public static class AddressFormatter
{
    public static string Format(string host, int port)
    {
        return host + ":" + port;
    }
}
