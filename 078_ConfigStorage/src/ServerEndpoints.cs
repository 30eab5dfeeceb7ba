using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Gardalor.Util;

/// <summary>
/// A server's address as this server sees it: whether it names this machine, and whether a server answers there.
/// </summary>
internal static partial class ServerEndpoints
{
    private const int OnlineCheckTimeoutMs = 3000;

    /// <summary>
    /// True when the URL's host is this machine: a loopback address, the machine's name or one of its own addresses.
    /// </summary>
    public static bool IsCurrentServerUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        string host = UrlHelper.GetHostFromUrl(url);
        if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
            return true;

        if (!IPAddress.TryParse(host, out IPAddress address))
            return false;

        return IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(networkInterface => networkInterface.GetIPProperties().UnicastAddresses)
            .Any(unicastAddress => unicastAddress.Address.Equals(address));
    }

    /// <summary>
    /// True when a server accepts a connection on the URL's host and port (8080 when the URL names none) within 3 s.
    /// </summary>
    public static bool IsOnline(string url)
    {
        try
        {
            using (var client = new TcpClient())
            {
                var connect = client.ConnectAsync(UrlHelper.GetHostFromUrl(url), UrlHelper.GetPortFromUrl(url, 8080));
                return connect.Wait(OnlineCheckTimeoutMs) && client.Connected;
            }
        }
        catch (Exception)
        {
            return false;
        }
    }
}
