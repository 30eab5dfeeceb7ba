using System;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The sound the server sends to a camera over UDP (the output sound of the Apix Box/E2 type, ApixDevicePlugin,
/// registered as G.711 mu-law at 8 kHz in 1024-byte frames; also named by LtvCameraPlugin): each queued frame is sent
/// as it is, one datagram, to the camera's address and port (no file gives another port or any framing).
/// </summary>
public class UdpSoundStreamProvider : SoundQueueStreamBase
{
    private UdpClient _client;

    public UdpSoundStreamProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        _client = new UdpClient();
        _client.Connect(ipAddress, port);
        return true;
    }

    protected override void ClearSources()
    {
        ClearQueue();
        if (_client != null)
        {
            _client.Close();
            _client = null;
        }
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        var data = frame.UndecodedRefData;
        var body = new byte[data.Length];
        Buffer.BlockCopy(data.Buffer, data.Offset, body, 0, data.Length);
        _client.Send(body, body.Length);
    }
}
