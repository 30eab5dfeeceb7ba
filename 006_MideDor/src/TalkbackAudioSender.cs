/*
 * Sends talkback audio to a device over a raw TCP connection on port 80. OpenStream clears the
 * queue, connects and writes a hand-built HTTP POST header. PlaybackLoop then writes each queued
 * G.711 µ-law frame's undecoded bytes as the request body until cancellation. PushSoundFrame fills
 * the queue that the loop drains, and ClearSources releases the client.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;

public class TalkbackAudioSender : CameraStreamBase
{
    private const int PacingInterval = 130;
    private System.IO.Stream _stream;
    private TcpClient _client;
    private readonly OutputSoundQueue _soundQueue = new OutputSoundQueue(16);
    public TalkbackAudioSender(ConnectionParameters conParams, SubStreamParameters[] subParams, bool isAlternative) : base(conParams, subParams)
    {
    }

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _soundQueue.Enqueue(frame);
    }

    protected override bool OpenStream(CancellationToken cancellationToken)
    {
        SetServerAndPort(80);
        // Clearing before connecting drops frames that were queued for an earlier connection.
        _soundQueue.Clear();
        _client = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _client.Connect(ipAddress, port);
        _stream = _client.GetStream();
        var str = BuildRequestHeader();
        var shapesBytes = Encoding.UTF8.GetBytes(str);
        _stream.Write(shapesBytes, 0, shapesBytes.Length);
        return true;
    }

    protected override void ClearSources()
    {
        SocketCloser.ReleaseClient(_client);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        var tempCountingToWriting = new Throttle(PacingInterval);
        var fr = (RawG711UFrame)null;

        while (!cancellationToken.IsCancellationRequested)
        {
            tempCountingToWriting.WaitIfNeeded();

            // A null result, or a frame of another type, writes nothing, and the loop goes back to
            // check cancellation.
            fr = _soundQueue.Dequeue(1000) as RawG711UFrame;

            if (fr != null)
            {
                _stream.Write(fr.UndecodedRefData.Buffer, fr.UndecodedRefData.Offset, fr.UndecodedRefData.Length);
            }
        }
    }

    private string BuildRequestHeader()
    {
        // Content-Length is set to int.MaxValue so the body can be streamed without a known
        // length.
        string requestString = string.Format("POST /live/audiocomm.cgi HTTP/1.1\r\nCache-Control: no_cache, must-revalidate\r\nConnection: close\r\nPragma: no_cache\r\nContent-Type: audio/MP4U\r\nExpires: -1\r\nUser-Agent: Ipcms/1.0\r\nContent-Length: 2147483647\r\nHost: {0}\r\n\r\n", ipAddress);
        return requestString;
    }
}
