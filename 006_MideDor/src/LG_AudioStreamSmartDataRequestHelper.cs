using System.IO;
using System.Text;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// The LG L-series sound to the camera (Plugin_LG's AudioDirect stream; the type sends G.711 A-law, 8000 Hz): one
/// HTTP POST held open on the camera's web port, each queued sound frame written as body bytes. No file gives the
/// camera's command, so the path is the plainest one of its httpapi (as its SendPTZ command is formed).
/// </summary>
public class LG_AudioStreamSmartDataRequestHelper : SoundQueueStreamBase
{
    public const string SendAudioPath = "/httpapi/SendAudio?action=sendaudio";

    private ITcpClient _tcpClient;
    private Stream _audioStream;

    public LG_AudioStreamSmartDataRequestHelper(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken token)
    {
        SetServerAndPort(80);
        // The oversized Content-Length keeps the POST open for the life of the stream.
        string request = string.Format("POST {0} HTTP/1.1\r\nHost: {1}\r\nAuthorization: Basic {2}\r\nContent-Type: audio/G711A\r\nContent-Length: 9999999\r\nConnection: Keep-Alive\r\n\r\n",
            SendAudioPath, ipAddress, AuthenticationHelper.ComputeBasicAuthToken(credentials));
        byte[] bytes = Encoding.ASCII.GetBytes(request);
        _tcpClient = tcpClientFactory.CreateTcpClient(conParams);
        _tcpClient.Connect(ipAddress, port);
        _audioStream = _tcpClient.GetStream();
        _audioStream.Write(bytes, 0, bytes.Length);
        return true;
    }

    protected override void ClearSources()
    {
        if (_audioStream != null)
            _audioStream.Close();
        if (_tcpClient != null)
            _tcpClient.Close();
    }

    protected override void ProcessSoundFrame(RawSoundFrame frame)
    {
        _audioStream.Write(frame.UndecodedRefData.Buffer, frame.UndecodedRefData.Offset, frame.UndecodedRefData.Length);
    }
}
