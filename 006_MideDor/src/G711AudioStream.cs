/*
 * Sends outgoing G711A audio to the device over HTTP. OpenStream opens the device's audio channel
 * with a CGI GET, then opens a raw TCP connection and writes a hand-built POST header. After that,
 * ProcessSoundFrame appends each frame's bytes to the open request body. ClearSources closes the
 * socket side first and then asks the device to close the channel.
 */
using Gardalor;
using Gardalor.Extensions;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;
using System.IO;
using System.Text;
using System.Threading;

public class G711AudioStream : AudioStreamBase
{
    private ITcpClient _tcpClient;
    private Stream _audioStream;

    public G711AudioStream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken b)
    {
        // Runs first because the CGI calls and the raw TCP connect below use the server and port
        // values set here, with 80 as the port.
        SetServerAndPort(80);

        if (!OpenAudioChannel())
        {
            return false;
        }

        if (!StartAudioSending())
        {
            return false;
        }

        return true;
    }

    protected override void ClearSources()
    {
        if (_audioStream != null)
            _audioStream.Close();

        if (_tcpClient != null)
            _tcpClient.Close();

        CloseAudioChannel();
    }

    protected override void ProcessSoundFrame(RawSoundFrame b)
    {
        // Writes frame bytes straight into the open POST body with no framing, so it relies on
        // OpenStream having set _audioStream.
        _audioStream.Write(b.UndecodedRefData.Buffer, b.UndecodedRefData.Offset, b.UndecodedRefData.Length);
    }

    private bool OpenAudioChannel()
    {
        IWebRequest webRequest = tcpClientFactory.CreateWebRequest(conParams, "/cgi-bin/media.cgi?submenu=Audio&action=Open&Channel=0&EncodingType=G711A");
        webRequest.Method = "GET";
        IWebResponse response = webRequest.GetResponse();
        webRequest.Close();

        return (response.StatusCode == System.Net.HttpStatusCode.OK);
    }

    private bool CloseAudioChannel()
    {
        IWebRequest webRequest = tcpClientFactory.CreateWebRequest(conParams, "/cgi-bin/media.cgi?submenu=Audio&action=Close&Channel=0");
        webRequest.Method = "GET";
        IWebResponse response = webRequest.GetResponse();
        webRequest.Close();

        return (response.StatusCode == System.Net.HttpStatusCode.OK);
    }

    private bool StartAudioSending()
    {
        string authorizationHeader = "Basic " + AuthenticationHelper.ComputeBasicAuthToken(credentials);
        // The header announces a fixed content length and keep-alive, and the frames written later
        // form the body.
        string httpPostRequest = string.Format("POST /cgi-bin/media.cgi?submenu=Audio&action=Send&Channel=0 HTTP/1.1\r\nAuthorization: {0}\r\nContent-Type: Audio/G711A\r\nContent-length: 9999999\r\nConnection: Keep-Alive\r\n\r\n", authorizationHeader);
        byte[] bytes = Encoding.UTF8.GetBytes(httpPostRequest);

        _tcpClient = tcpClientFactory.CreateTcpClient(conParams);
        // For a push device channel the connection targets the channel Id as host name instead of
        // the IP address.
        string nameOrIpAddress = base.ConParams.PushDeviceChannel ? base.ConParams.Id.ToString() : ipAddress;
        _tcpClient.Connect(nameOrIpAddress, port);

        _audioStream = _tcpClient.GetStream();
        _audioStream.Write(bytes, 0, bytes.Length);

        return true;
    }
}
