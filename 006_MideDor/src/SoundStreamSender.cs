/*
 * Sends outgoing sound to a device over raw TCP. OpenStream connects, writes a fixed handshake and
 * reads up to 128 bytes of reply. PushSoundFrame adds frames to a queue built with 20.
 * PlaybackLoop takes frames from that queue, wraps each one in a fixed-size packet with a header
 * and a trailer, writes the packet, waits on a throttle built with FrameIntervalMs and reads any
 * pending reply. When Dequeue returns null, the loop just checks for cancellation again.
 */
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;
using System;
using System.Net.Sockets;
using System.Threading;

internal class SoundStreamSender : CameraStreamBase
{
    private TcpClient tcpClient;

    private NetworkStream networkStream;

    private const int FrameIntervalMs = 125;

    private readonly byte[] responseBuffer = new byte[128];

    private readonly OutputSoundQueue soundQueue = new OutputSoundQueue(20);

    private readonly byte[] handshakePacket = new byte[]
    {
        0,
        0,
        0,
        8,
        0,
        0,
        0,
        1
    };

    private readonly byte[] soundHeader = new byte[]
    {
        0,
        0,
        2,
        22,
        0,
        0,
        0,
        4,
        0,
        1,
        0,
        0,
        1,
        248
    };

    private readonly byte[] soundTrailer = new byte[16];

    public SoundStreamSender(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        // The connection uses port 9090, not the 80 passed above. The Read call then blocks until
        // the device replies to the handshake, and the reply is never inspected.
        tcpClient.Connect(ipAddress, 9090);
        networkStream = tcpClient.GetStream();
        networkStream.Write(handshakePacket, 0, handshakePacket.Length);
        networkStream.Read(responseBuffer, 0, 128);
        return true;
    }

    protected override void ClearSources()
    {
        SocketCloser.ReleaseClient(tcpClient);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        Throttle obj = new Throttle(FrameIntervalMs);
        // The packet has a 14-byte header at 0, the payload from 14 and a 16-byte trailer at 518,
        // which makes 534 bytes. The same array is reused for every frame.
        byte[] array = new byte[534];
        while (!cancellationToken.IsCancellationRequested)
        {
            RawSoundFrame rawSoundFrame = soundQueue.Dequeue(1000);
            if (rawSoundFrame != null)
            {
                Buffer.BlockCopy(soundHeader, 0, array, 0, soundHeader.Length);
                // The payload is copied up to the end of the packet; anything beyond 504 bytes reaches into
                // the trailer area and is then overwritten by it.
                Buffer.BlockCopy(rawSoundFrame.UndecodedRefData.Buffer, 0, array, soundHeader.Length, Math.Min(rawSoundFrame.UndecodedRefData.Length, array.Length - soundHeader.Length));
                Buffer.BlockCopy(soundTrailer, 0, array, 518, soundTrailer.Length);
                networkStream.Write(array, 0, array.Length);
                obj.WaitIfNeeded();
                // The read only runs when DataAvailable is true, so the loop never blocks while
                // the device has sent nothing.
                if (networkStream.DataAvailable)
                {
                    networkStream.Read(responseBuffer, 0, 128);
                }
            }
        }
    }

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        soundQueue.Enqueue(frame);
    }
}
