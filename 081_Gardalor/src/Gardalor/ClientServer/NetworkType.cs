namespace Gardalor.ClientServer
{
    /// <summary>
    /// Where the client a request processor answers is on the network: on this server's local network (a loopback,
    /// private or link-local address) or beyond it.
    /// </summary>
    public enum NetworkType
    {
        Local,
        Wan
    }
}
