/*
 * Holds the POS address and port and keeps at most one TcpClient open, closing any earlier client
 * on each Connect. TryConnectAsync is a separate one-off probe that disposes its own client.
 */
using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using PosTerminalPlugin.Settings;

internal class PosTcpConnection : IDisposable
{
    private readonly string _address;
    private readonly int _port;

    private TcpClient _client;

    public PosTcpConnection(PosTerminalChannelSettings settings)
    {
        _address = settings.Address;
        _port = settings.Port;
    }

    public void Dispose()
    {
        CloseClient();
    }

    public static async Task<bool> TryConnectAsync(string address, int port)
    {
        using (var client = new TcpClient())
        {
            await client.ConnectAsync(address, port);
            return client.Connected;
        }
    }

    public NetworkStream Connect()
    {
        if (_client != null)
        {
            CloseClient();
        }

        _client = new TcpClient();
        var keepAliveValues = CreateKeepAliveValues();
        // The 12-byte value is the Windows keep-alive structure: an on flag, the idle time and the
        // probe interval, both in milliseconds.
        _client.Client.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
        // Reads and writes on the returned stream fail after 15 seconds without progress.
        _client.ReceiveTimeout = 15000;
        _client.SendTimeout = 15000;
        _client.Connect(_address, _port);
        return _client.GetStream();
    }

    private static byte[] CreateKeepAliveValues()
    {
        var values = new byte[12];
        // Keep-alive is enabled (1), with the first probe after 5000 ms idle and then one every
        // 500 ms.
        Array.Copy(BitConverter.GetBytes(1U), 0, values, 0, 4);
        Array.Copy(BitConverter.GetBytes(5000U), 0, values, 4, 4);
        Array.Copy(BitConverter.GetBytes(500U), 0, values, 8, 4);
        return values;
    }

    private void CloseClient()
    {
        // Setting the field to null lets Connect and Dispose be called repeatedly without closing
        // a client twice.
        _client?.Close();
        _client = null;
    }
}
