/*
 * Logs in to a camera's web interface with HTTP form posts, then opens a raw TCP connection and
 * sends its own POST to request the video stream. The incoming stream is split into video and
 * audio frames, which are handed to the base class's raw frame handlers. Authenticate must finish
 * first: it sets up the socket and stream that CreateReader wraps and that StartStreaming reads.
 * StartStreaming loops over chunks until cancellation and routes each one by content type.
 * Disconnect closes the TCP client.
 */
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

public class GoformVideoProvider : FrameProviderBase9
{
    private const string userAgent = "LtvGorizont";
    /// <summary>
    /// Stays null until InitNetworkStream succeeds; Disconnect clears tcpClient but leaves this
    /// reference set.
    /// </summary>
    private Stream nwStream = null;
    private TcpClient tcpClient = null;

    private FrameAssembler3 m_videoPacketizer;
    private StreamSink m_audioStreamSink;
    private ChunkRouter m_videoStreamSink;
    private readonly IFrameContext m_vsync = new RawVideoCodec();
    private readonly IAudioFormat m_async = new DefaultChunkTagSet();
    private readonly ChunkMarker m_chunkMarker = new ChunkMarker();

    public GoformVideoProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        :base(conParams, subParams)
    {
    }

    protected override bool Authenticate()
    {
        SetTimeoutForAllOperations(80);

        string respStr;
        string reqUrl = string.Format("http://{0}:{1}{2}", Host, Port, "/goform/formLogin");
        string cookie1 = LoginEncoder.GetCookieName();
        string cookie1Val = LoginEncoder.GetCookie1Val(CameraCredentials.UserName, CameraCredentials.Password);
        // The cookie name goes with a value derived from the credentials, and the same name is
        // sent again as the cookie parameter in the later requests.
        string reqPars = string.Format("f_CookieValue={0}&f_LOGIN={1}", cookie1, cookie1Val);
        
        respStr = HttpHelper4.SendHttpRequest(CameraCredentials, reqUrl, reqPars, Encoding.UTF8, false/*telemetryMode*/);
        // A failed request is only logged and the sequence goes on, so only socket setup or the
        // video request can make Authenticate return false.
        if (respStr == null)
            Logger.Warn("{EE883FDC-25E4-4F4B-A376-964F2F1C79EA}");

        reqUrl = string.Format("http://{0}:{1}{2}", Host, Port, "/goform/wv_start");
        // reqPars now holds the cookie parameter, which is reused as the audio request prefix and
        // as the video POST body.
        reqPars = string.Format("cookie={0}", cookie1);
        respStr = HttpHelper4.SendHttpRequest(CameraCredentials, reqUrl, reqPars, Encoding.UTF8, false/*telemetryMode*/);
        if (respStr == null)
            Logger.Warn("{CD0824EC-24E8-41B1-BD81-370F22F3FF68}");

        if (conParams.IsSoundOn)
        {
            reqUrl = string.Format("http://{0}:{1}{2}", Host, Port, "/goform/wv_set_audio");
            // For a cookie name X the body becomes "cookie=X&audio_on_off=1".
            string audioPars = string.Format("{0}&audio_on_off=1", reqPars);
            respStr = HttpHelper4.SendHttpRequest(CameraCredentials, reqUrl, audioPars, Encoding.UTF8, false/*telemetryMode*/);
            if (respStr == null)
                Logger.Warn("{BBBCB9C6-9BFD-4F42-BA23-3D3F9230E3B0}");
        }

        // The socket must be open before StartVideoSteam writes to nwStream.
        if (!InitNetworkStream())
            return false;

        if (!StartVideoSteam(reqPars))
            return false;

        return true;
    }

    private bool InitNetworkStream()
    {
        try
        {
            tcpClient = SocketFactory.CreateTcpClient(this.conParams.IsNarrow, this.conParams.IsIpv6Enabled);
            tcpClient.Connect(Host, Port);
            nwStream = tcpClient.GetStream();
            return true;
        }
        catch (Exception _ex_)
        {
            Logger.Error(_ex_, "{7FB0E391-F768-41AE-AE6F-5BA8BB7CFBE7}");
            return false;
        }
    }

    private bool StartVideoSteam(string req)
    {
        try
        {
            byte[] requestBody = Encoding.UTF8.GetBytes(req);
            // The request is written by hand on the raw socket, so the response arrives on
            // nwStream. Content-Length is the UTF-8 byte count of the body: "cookie=X" gives 8.
            string h = string.Format("POST /goform/wv_get_video HTTP/1.1\r\nAccept: */*\r\nUser-Agent: {0}\r\nContent-Type: application/x-www-form-urlencoded\r\nContent-Length: {1}\r\nConnection: Keep-Alive\r\n\r\n", userAgent, requestBody.Length);
            byte[] requestHeader = Encoding.UTF8.GetBytes(h);

            // The header goes out first and the body follows it directly.
            nwStream.Write(requestHeader, 0, requestHeader.Length);
            nwStream.Write(requestBody, 0, requestBody.Length);

            return true;
        }
        catch (Exception _ex_)
        {
            Logger.Error(_ex_, "{10A525EB-254E-41ED-AA1D-333B787E6A2B}");
            return false;
        }
    }

    protected override void Disconnect()
    {
        if (tcpClient != null)
        {
            tcpClient.Close();
            // Clearing the field lets a later Authenticate create a new client.
            tcpClient = null;
        }
    }

    protected override void StartStreaming()
    {
        byte[] packetStart = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 };
        byte[] videoEndBoundary = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x09 };

        // Assembled frames go to OnRawVideoFrame, and the two byte sequences above are submitted
        // to it before any stream data.
        this.m_videoPacketizer = new FrameAssembler3(ReferencedBytes);
        this.m_videoPacketizer.FrameReceived += base.OnRawVideoFrame;
        this.m_videoPacketizer.Submit(packetStart, true, this.m_vsync);
        this.m_videoPacketizer.Submit(videoEndBoundary, true, this.m_vsync);

        this.m_audioStreamSink = new StreamSink(ReferencedBytes);
        this.m_audioStreamSink.RawSoundFrameReady += base.OnRawSoundFrame;

        // Video chunks pass through this router with the chunk marker and then reach
        // OnVideoByteDataChunk_, which feeds the assembler.
        this.m_videoStreamSink = new ChunkRouter(this.m_chunkMarker, this.OnVideoByteDataChunk_);

        ChunkReader reader = ServiceLocator.CreateBorderReader<ChunkReader>(StreamContext);
        // Runs until m_cancelRequested is set, and each chunk is dispatched with the reader's
        // content type at that moment.
        while (!this.m_cancelRequested)
        {
            ByteDataChunk chunk = ((IChunkSource)reader).ReadDataChunk();
            DispatchChunk(chunk, reader.GetContentType());
        }

    }

    protected override ChunkParser CreateReader()
    {
        // Wraps nwStream, so it works only after InitNetworkStream has succeeded.
        return new FrameParser(this.nwStream, null, null);
    }


    protected void DispatchChunk(ByteDataChunk chunk, string contentType)
    {
        // Matching is by substring and octet-stream is checked first, so a type containing both
        // goes to video. Chunks of any other type are dropped.
        if (contentType.Contains("octet-stream"))
        {
            m_videoStreamSink.Write(chunk);
            return;
        }
        if (contentType.Contains("audio"))
        {
            OnAudioByteDataChunk_(chunk);
            return;
        }
    }

    private void OnAudioByteDataChunk_(ByteDataChunk chunk)
    {
        // The first 32 bytes of each audio chunk are skipped. A 352-byte chunk gives 320 audio
        // bytes starting at BeginOffset + 32, and a chunk of 32 bytes or fewer is logged and
        // dropped.
        int audioDataLen = chunk.Length - 32;
        if (audioDataLen <= 0)
        {
            Logger.Warn("{96729194-DAE3-41D7-BA83-C300AECDFE8C}");
            return;
        }

        this.m_audioStreamSink.Write(chunk.Buffer, chunk.BeginOffset + 32, audioDataLen, this.m_async);
    }

    /// <summary>
    /// Every video chunk from the router is fed to the assembler with the same video format
    /// context.
    /// </summary>
    protected virtual void OnVideoByteDataChunk_(ByteDataChunk chunk)
    {
        m_videoPacketizer.Submit(chunk, true, this.m_vsync);
    }

}
