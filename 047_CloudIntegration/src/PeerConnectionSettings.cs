/*
 * Holds a peer-connection on/off flag and its local and remote end points; Disabled is a shared
 * instance with the flag off and no end points.
 */
using System.Net;

public class PeerConnectionSettings
{
    public static readonly PeerConnectionSettings Disabled = new PeerConnectionSettings
    {
        Enabled = false,
        LocalEndPoint = null,
        RemoteEndPoint = null
    };

    public bool Enabled { get; set; }

    public IPEndPoint LocalEndPoint { get; set; }

    public IPEndPoint RemoteEndPoint { get; set; }
}
