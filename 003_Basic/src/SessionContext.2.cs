/*
 * Groups a completion event, network credentials, addresses, port and response strings.
 */
using System.Net;
using System.Threading;

internal struct SessionContext
{
    public ManualResetEvent CompletionEvent;
    public NetworkCredential Credentials;
    public string[] Addresses;
    public int Port;
    public string[] Responses;
}
