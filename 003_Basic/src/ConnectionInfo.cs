/*
 * Bundles host names, service names, a port, a network credential and a completion event in one
 * value.
 */
using System.Net;
using System.Threading;

internal struct ConnectionInfo
{
    public ManualResetEvent CompletedEvent;
    public NetworkCredential Credential;
    public string[] HostNames;
    public int Port;
    public string[] ServiceNames;
}
