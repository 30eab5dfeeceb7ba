using System.Net.Sockets;

/// <summary>
/// Closes a sound sender's connection to the camera when its stream stops; a connection never opened is left alone.
/// </summary>
internal static class SocketCloser
{
    public static void ReleaseClient(TcpClient client)
    {
        if (client != null)
            client.Close();
    }
}
