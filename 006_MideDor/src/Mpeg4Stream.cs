/*
 * Streams MPEG-4 video from a camera over an HTTP GET on a raw TCP socket, and follows the same
 * connect, check and retry path as the H.264 and JPEG streams. OpenStream first asks for
 * "mpeg4(2)" whatever the stream type, and falls back to plain "mpeg4" after closing the first
 * client. Request stores the client and stream that CreateRtpParser wraps. PlaybackLoop feeds
 * chunks to a base VideoStreamDecoder with a RawVideoCodec until cancellation, and parsed frames
 * go to FrameParsed.
 */
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Text;

using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

using Basic.Parsing.TransportLevel.Pattern;

internal class Mpeg4Stream : CameraStreamBase
{
    private VideoStreamDecoder parser;
    protected TcpClient TcpClient;
    protected System.IO.Stream networkStream;
    /// <summary>
    /// A single RawVideoCodec is passed to every ParseData call.
    /// </summary>
    private readonly VideoCodec2 mJpegParser = new RawVideoCodec();

    public Mpeg4Stream(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    private string GetRequestMessage()
    {
        return string.Format("GET /api/video?encode=mpeg4 HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
    }

    private string GetRequestMessage2()
    {
        // Unlike the H.264 and JPEG requests, this does not look at the stream type.
        return string.Format("GET /api/video?encode=mpeg4(2) HTTP/1.1\r\nHost: {0}\r\n\r\n", ipAddress);
    }

    protected override bool OpenStream(CancellationToken ct)
    {
        SetServerAndPort(80);

        if (Request(GetRequestMessage2()))
        {
            return true;
        }

        // Closing here frees the first client before Request replaces TcpClient and networkStream.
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

        // A null reply would make Regex.IsMatch throw ArgumentNullException before the empty-reply
        // message is reached.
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
        this.parser = new VideoStreamDecoder(memoryManager);
        this.parser.FrameParsed += FrameParsed;
        var reader = ServiceLocator.NewDeferredRefluentReader<ChunkReader3>(BaseReadCycle);
        while (!ct.IsCancellationRequested)
        {
            var dataChunk = reader.ReadChunk(ct);
            // Chunks are parsed with true, the same flag the JPEG stream passes and the opposite
            // of the H.264 stream.
            this.parser.ParseData(dataChunk, true, mJpegParser);
        }
    }

    protected override ParserParameters CreateRtpParser()
    {
        // The same header string is given as both start and end pattern, with
        // IncomingBorder.QuantityBytes.
        return new PatternParser3(networkStream, ByteBufferReaderBase.MJpegHeaderString,
            ByteBufferReaderBase.MJpegHeaderString, IncomingBorder.QuantityBytes);
    }
}
