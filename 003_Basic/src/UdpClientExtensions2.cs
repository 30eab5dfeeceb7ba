public static partial class UdpClientExtensions2 {
    /// <summary>
    /// Receives one datagram into buffer through the underlying socket and returns its byte count.
    /// </summary>
    public static int ReceiveBytes(this System.Net.Sockets.UdpClient client, byte[] buffer) {
        return client.Client.Receive(buffer);
    }
}
