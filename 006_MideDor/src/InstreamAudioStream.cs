/*
 * Sends outgoing audio to the device over a raw TCP connection to port 80. It writes an HTTP POST
 * header with basic authorization, then streams frame bytes as the request body. PushSoundFrame
 * fills a queue that PlaybackLoop drains until cancellation. OpenStream must succeed before
 * PlaybackLoop, because the loop writes to the stream it opens. ClearSources closes that stream
 * and the client.
 */
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using Basic.Queues;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal class InstreamAudioStream : CameraStreamBase
{
    private System.IO.Stream _ps;
    private TcpClient _tcpClient;
    /// <summary>
    /// Shared between the producer PushSoundFrame and the consumer PlaybackLoop.
    /// </summary>
    private readonly OutputSoundQueue _osq = new OutputSoundQueue(16);

    public InstreamAudioStream(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams,subParams)
    {
        
    }

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _osq.Enqueue(frame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        // Drops frames queued before this (re)open so they are not sent on the new connection.
        _osq.Clear();
        _tcpClient = TcpClientFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        _tcpClient.Connect(this.ipAddress, this.port);
        _ps = _tcpClient.GetStream();

        //HEADER INIT
        string strOutput = BuildHeader();
        Byte[] HeaderBuf = Encoding.UTF8.GetBytes(strOutput);
        _ps.Write(HeaderBuf, 0, HeaderBuf.Length);

        return true;
    }

    protected override void ClearSources()
    {
        if (_ps != null)
        {
            _ps.Close();
            _ps = null;
        }

        if (_tcpClient != null)
        {
            _tcpClient.Close();
            _tcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // The `as` cast makes any frame that is not G.711 µ-law null, and the check below
            // skips it. The loop exits only through the token.
            RawG711UFrame soundFrame = _osq.Dequeue(122) as RawG711UFrame;

            if (soundFrame != null)
            {
                // Only the frame's payload bytes are written, with no framing, so they form one
                // continuous request body.
                _ps.Write(soundFrame.UndecodedRefData.Buffer, soundFrame.UndecodedRefData.Offset, soundFrame.UndecodedRefData.Length);
            }
        }
        
    }

    private string BuildHeader()
    {
        string authLogin = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);

        // The header ends with a blank line, so everything written to the stream afterwards is the
        // body. The large Content-Length lets that body keep growing for the whole session.
        string strOutput = "POST /cgi-bin/instream.cgi HTTP/1.1\r\n" +
                           "User-Agent: {0}\r\n" +
                           "Host: {1}\r\n" +
                           "Connection: Keep-Alive\r\n" +
                           "Cache-Control: no-cache\r\n" +
                           "Content-Type: audio/basic\r\n" +
                           "Content-Length: 30000000\r\n" +
                           "Authorization: {2}\r\n\r\n";
        // Fills {0} with the product name, {1} with the host address and {2} with the "Basic"
        // authorization value.
        strOutput = string.Format(strOutput, QueryStringHelper.ProductName, ipAddress, authLogin);
        return strOutput;
    }

}
