/*
 * Bundles a stop event, credentials, server and extra URLs, and a timeout for connecting.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;

internal struct ConnectionParameters
{
    public ManualResetEvent StopEvent;
    public NetworkCredential Credentials;
    public string[] ServerUrls;
    public int Timeout;
    public string[] ExtraUrls;
}
