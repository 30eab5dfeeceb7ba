/*
 * Streams H.264 video from a camera over a plain HTTP GET on a raw TCP socket. OpenStream first
 * requests a numbered substream chosen by stream type; if the reply lacks "200 OK", it closes that
 * client and retries with the unnumbered request. Request stores the TcpClient and network stream
 * in fields that CreateRtpParser later reads, so a connection must be open before the parser is
 * made. PlaybackLoop then reads chunks until cancellation and feeds each to an H264FrameParser2,
 * whose StopByteDetector border calls CompleteFrame when a unit starts with 'f'.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Pattern;

internal class H264Stream3 : CameraStreamBase
{
    private VideoStreamDecoder parser;
    protected TcpClient TcpClient;
    /// <summary>
    /// Set by each Request call and read by CreateRtpParser, so it holds the stream of whichever
    /// request was made last.
    /// </summary>
    protected System.IO.Stream networkStream;
    /// <summary>
    /// Built once in the constructor from the "usenalunitvalidation" option, which defaults to
    /// false, and passed to every ParseData call.
    /// </summary>
    private readonly VideoCodec2 _mJpegParser;

    public H264Stream3(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        bool useNalUnitValidation = GetInAdditionalOptionsOrReturnDefault("usenalunitvalidation", false);
        _mJpegParser = new NalUnitValidator(useNalUnitValidation);
    }

    private string GetRequestMessage()
    {
        return string.Format("GET /api/video?encode=h264 HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
    }

    private string GetRequestMessage2()
    {
        // SubjectAnalysis asks for "h264(1)" and every other stream type asks for "h264(2)".
        if (subParams.StreamType == StreamTypes.SubjectAnalysis)
        {
            return string.Format("GET /api/video?encode=h264(1) HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
        }
        else
        {
            return string.Format("GET /api/video?encode=h264(2) HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
        }
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        SetServerAndPort(80);

        if (Request(GetRequestMessage2()))
        {
            return true;
        }

        // Closes the first client before the retry, because the second Request overwrites
        // TcpClient and networkStream.
        ClearSources();

        return Request(GetRequestMessage());
    }

    private bool Request(string req)
    {
        this.TcpClient = SocketFactory.CreateClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        this.TcpClient.Connect(ipAddress, port);

        this.networkStream = this.TcpClient.GetStream();

        var data = Encoding.UTF8.GetBytes(req);

        networkStream.Write(data, 0, data.Length);

        var response = SocketCloser.GetHttpReplyFromStream(this.networkStream);

        // The pattern may match anywhere in the reply, so "HTTP/1.1 200 OK" and "200OK" both pass,
        // while "404 Not Found" fails and returns false.
        if (!Regex.IsMatch(response, "200\\s*OK"))
        {
            Logger.Log("Запрос: " + req);

            if (string.IsNullOrEmpty(response))
            {
                Logger.Log("Неверный запрос для получения видеопотока");
            }
            else
            {
                Logger.Log("Ответ на запрос: " + response);
            }

            return false;
        }

        return true;
    }

    protected override void ClearSources()
    {
        if (this.TcpClient != null)
        {
            this.TcpClient.Close();
            this.TcpClient = null;
        }
    }

    protected override void PlaybackLoop(CancellationToken ct)
    {
        // A new parser is made on each PlaybackLoop call, and its FrameParsed handler is attached
        // before the first chunk is read so no frame is missed.
        this.parser = new H264FrameParser2(memoryManager);

        this.parser.FrameParsed += FrameParsed;
        var reader = ServiceLocator.NewDeferredRefluentReader<ChunkReader3>(BaseReadCycle);
        while (!ct.IsCancellationRequested)
        {
            var dataChunk = reader.ReadChunk(ct);
            // The chunk goes to the parser with false and the validator built in the constructor,
            // and this repeats until the token is cancelled.
            this.parser.ParseData(dataChunk, false, _mJpegParser);
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new PatternParser3(networkStream, ByteBufferReaderBaseSecondary.MJpegHeaderString,
            ByteBufferReaderBaseSecondary.MJpegHeaderString, IncomingBorder.QuantityBytes);
    }
}

internal class H264FrameParser2 : VideoStreamDecoder
{
    public H264FrameParser2(IBytesMemoryManager memoryManager)
        : base(memoryManager)
    {
    }

    /// <summary>
    /// Ignores isFirst and returns a fresh StopByteDetector each time, so CompleteFrame runs
    /// whenever a unit begins with 'f'.
    /// </summary>
    protected override ByteBufferReaderBaseSecondary CreateBorder(bool isFirst)
    {
        var detector = new StopByteDetector(ReferencedBytesFactory, CompleteFrame);
        return detector;
    }
}
