/*
 * Bundles a stop event, credentials, addresses, port and aliases into one value.
 */
using System.Net;
using System.Threading;

internal struct ConnectionContext
{
    public ManualResetEvent StopEvent;
    public NetworkCredential Credentials;
    public string[] Addresses;
    public int Port;
    public string[] Aliases;
}
