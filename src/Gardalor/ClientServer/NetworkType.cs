namespace Gardalor.ClientServer
{
    /// <summary>
    /// Where the client a request processor answers is on the network: on this server's local network (a loopback,
    /// private or link-local address) or beyond it; P2P: over a peer link through the cloud (047's PeerServerService).
    /// </summary>
    public enum NetworkType
    {
        Local,
        Wan,
        P2P
    }
}
