/*
 * Sends audio frames over a raw TCP connection to the device's native media port.
 * CreateInitializedClient connects, writes an authentication message built from the connection's
 * credentials and reads a 32-byte reply, disposing the client if any of these steps throws. Each
 * Send turns one frame into a pooled buffer through SoundFrameBytesBuilder and writes it at once.
 * Dispose releases the TCP client through SocketCloser.
 */
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Utils.Network;

class TcpAudioClient : System.IDisposable, IAudioClient
{
    readonly ConnectionParameters _conParams;
    readonly IBytesMemoryManager _bytesMemoryManager;

    TcpClient _tcpClient;
    NetworkStream _stream;

    TcpAudioClient(ConnectionParameters conParams, IBytesMemoryManager bytesMemoryManager)
    {
        _conParams = conParams;
        _bytesMemoryManager = bytesMemoryManager;
    }

    public static
        TcpAudioClient CreateInitializedClient(ConnectionParameters conParams, int nativeMediaPort, IBytesMemoryManager bytesMemoryManager)
    {
        var retval = new TcpAudioClient(conParams, bytesMemoryManager);
        try
        {
            retval.Connect(nativeMediaPort);
        }
        catch
        {
            // Releases any socket already opened before the exception is rethrown to the caller.
            retval.Dispose();
            throw;
        }
        return retval;
    }

    public void Dispose()
    {
        SocketCloser.ReleaseClient(_tcpClient);
    }

    public void Send(Gardalor.Frames.Sound.RawSoundFrame soundFrame)
    {
        using (IReferencedBytes buffer = SoundFrameBytesBuilder.Build(soundFrame, _bytesMemoryManager))
        {
            StreamHelper.Write(_stream, buffer);
        }
    }

    void Connect(int nativeMediaPort)
    {
        // Takes the host part of the configured address and falls back to the whole address
        // string.
        string hostOrIp = NetworkAddressHelper.GetAddressPart(_conParams.Address, default(AddressPart), _conParams.Address);
        _tcpClient = SocketFactory.CreateClient(_conParams.IsNarrow, _conParams.IsIpv6Enabled);
        _tcpClient.Connect(hostOrIp, nativeMediaPort);
        _stream = _tcpClient.GetStream();

        NetworkCredential nc = ConnectionHelper.GetCredential(_conParams);
        using (IReferencedBytes request = AuthBytesBuilder.Build(nc, _bytesMemoryManager))
        {
            StreamHelper.Write(_stream, request);
        }

        // The reply is read into a 32-byte buffer and released without its content being checked;
        // the read only consumes it from the stream.
        using (IReferencedBytes replyBuff = _bytesMemoryManager.CreateReferencedBytes(0x20))
        {
            StreamHelper.Read(_stream, replyBuff);
        }
    }
}
