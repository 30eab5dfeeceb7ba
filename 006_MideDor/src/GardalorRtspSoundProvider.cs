/*
 * Sends audio to the camera over a raw TCP connection. OpenStream connects, writes a POST
 * /sendaudio header block with Basic authorization and returns, while PushSoundFrame fills an
 * AudioBuffer. PlaybackLoop then takes chunks from that buffer and writes them to the same stream
 * until the token is cancelled, so the audio bytes form the request body. ClearSources closes the
 * connection.
 */
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

internal class GardalorRtspSoundProvider : CameraStreamBase
{
    private readonly AudioBuffer _rtpOverUdpReceiver;
    private Stream _stream;
    private TcpClient _client;

    public GardalorRtspSoundProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        _rtpOverUdpReceiver = new AudioBuffer(4096, 1000);
    }

    protected override void PushSoundFrame(RawSoundFrame frame)
    {
        _rtpOverUdpReceiver.AddSoundFrame(frame);
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        // IsNarrow is handed to the socket factory, which decides how the client is built.
        _client = SocketFactory.CreateClient(conParams.IsNarrow);
        _client.Connect(ipAddress, port);
        _stream = _client.GetStream();
        var reqStr = GetReqString();
        var reqStrEncoded = Encoding.UTF8.GetBytes(reqStr);
        // No response is read. OpenStream reports success once the headers are written.
        _stream.Write(reqStrEncoded, 0, reqStrEncoded.Length);
        return true;
    }

    protected override void ClearSources()
    {
        // Guarded, so a second call, or a call before any connect, returns quietly.
        if (_client == null) return;
        _client.Close();
        _client = null;
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            byte[] bytes;
            bytes = (_rtpOverUdpReceiver.NextChunk());
            // When no chunk is ready, null is skipped and the loop asks the buffer again.
            if (bytes != null)
            {
                _stream.Write(bytes, 0, bytes.Length);
            }
        }
    }

    private string GetReqString()
    {
        var authStr = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials.UserName, credentials.Password);
        // The header block ends with a blank line, so whatever PlaybackLoop writes afterwards is
        // read as the body.
        var reqStr =
        string.Format("POST /sendaudio HTTP/1.1\r\n" +
        "User-Agent: {0}\r\n" +
        "Host: {1}\r\n" +
        "Connection: Keep-Alive\r\n" +
        "Authorization: {2}\r\n\r\n", ClientInfo.UserAgent, ipAddress, authStr);
        return reqStr;
    }
}
