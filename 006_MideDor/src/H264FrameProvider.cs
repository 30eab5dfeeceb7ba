/*
 * Opens an HTTP video stream from a device and turns it into decoded frames, with
 * H264FrameProvider handling H.264 and JpegFrameProvider handling JPEG. Each provider's
 * TryOpenStream first sends a channel-specific GET request and, if the reply lacks "200 OK",
 * closes that connection and retries with a simpler fallback request. Once a connection succeeds,
 * the connected networkStream is wrapped by CreateChunkSource into a marker-based chunk source, so
 * it only works after TryConnect has assigned the stream. ReadStream then feeds each chunk to a
 * decoder, whose FrameDecoded event is wired to OnFrameDecoded. On the H.264 path the decoder is
 * H264FrameDecoder, whose FilteringNaluStreamParser rejects NAL units by their first byte.
 */
using Basic.Data;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Frames.Video.H264;
using Gardalor.Frames.Video.YuvStreaming;
using Basic.BinaryValueConversion;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Gardalor.Diagnostics.Logging;
using H264 = Gardalor.Frames.Video.H264;
using Gardalor.Drawing.Imaging;
using Gardalor.Frames.Video.VideoFrameProviders;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Chunks;
using Basic.Parsing.TransportLevel.Parser;
using Basic.Parsing.TransportLevel.Parser.Utils;
using Basic.Parsing.TransportLevel.Pattern;
using System.Text.RegularExpressions;
internal class H264FrameProvider : FrameProviderBase2 {
    /// <summary>
    /// Holds a NalUnitValidator built once in the constructor; it is passed as the parser argument
    /// for every chunk that ReadStream hands to the decoder.
    /// </summary>
    private readonly EncoderSettings h264Parser;

    /// <summary>
    /// A fresh decoder is assigned at the start of each ReadStream call, so every read session gets
    /// a new decoder and a new FrameDecoded subscription.
    /// </summary>
    private ArchiveFrameDecoder decoder;
    
    /// <summary>
    /// Reassigned by every TryConnect attempt, so after TryOpenStream this holds the client of the
    /// last attempt made.
    /// </summary>
    protected TcpClient tcpClient;
    /// <summary>
    /// The stream of the last connection attempt; CreateChunkSource wraps this same object, so the
    /// HTTP reply and the video data are read from one stream.
    /// </summary>
    protected Stream networkStream;
    public H264FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
        // The extra parameter usenalunitvalidation defaults to false when it is absent, and the
        // value goes unchanged into the validator.
        var useNaluValidation= GetExtraParameter("usenalunitvalidation", false);
        h264Parser= new NalUnitValidator(useNaluValidation);
    }
    
	private string GetFallbackRequest() {
	    // Same request without a channel suffix; it is tried only after the channel-specific
	    // request was refused.
	    return string.Format("GET /api/video?encode=h264 HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
	}
	
	private string GetChannelRequest() {
	    
	    // FirstVideoChannel asks for h264(1) and every other stream type asks for h264(2). For
	    // example, a second channel produces GET /api/video?encode=h264(2) HTTP/1.1, a Host header
	    // set to HostAddress, and a blank line ending the header.
	    if (subParams.StreamType == StreamTypes.FirstVideoChannel) {
	        return string.Format("GET /api/video?encode=h264(1) HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
	    }
	    else {
	        return string.Format("GET /api/video?encode=h264(2) HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
	    }
    }
    
    protected override bool TryOpenStream(CancellationToken token) {
        // Port 80 is set as the default before connecting; TryConnect then connects to
        // controlPort.
        SetDefaultPort(80);
        if (TryConnect(GetChannelRequest()))
            return true;

        // Reached only when the reply lacked 200 OK. The first client is closed before TryConnect
        // creates a second one. An exception from Connect, Write or the reply read leaves
        // TryOpenStream without trying the fallback.
        CloseConnection();
        return TryConnect(GetFallbackRequest());
    }

    /// <summary>
    /// Пытаемся подключиться к камере со строкой доступа в качестве параметра
    /// </summary>
    private bool TryConnect(string request) {
        // Each attempt opens a new connection, so any client from an earlier attempt has to be
        // closed by the caller first, as TryOpenStream does.
        tcpClient= SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        tcpClient.Connect(HostAddress, controlPort);
        
        networkStream= tcpClient.GetStream();
        Byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);

        networkStream.Write(requestBytes, 0, requestBytes.Length);
        var retVal= TcpCloser.ReadHttpResponse(networkStream);

        // The pattern may match anywhere in the reply, with or without whitespace, for example in
        // "HTTP/1.1 200 OK" or "200OK". Any other reply logs the request and then the reply, and
        // returns false so the caller can try the fallback.
        if (!Regex.IsMatch(retVal, @"200\s*OK")) {
            Logger.Write("Request: " + request);

            // An empty reply is logged as an invalid request, because there is no reply text to
            // write.
            if (string.IsNullOrEmpty(retVal)) {
                Logger.Write("Invalid request for video stream");
            } else {
                Logger.Write("Reply to request: " + retVal);
            }
            return false;
        }

        return true;
    }

    protected override void CloseConnection() {
        // The null check makes a repeated call, or a call before any connection, a no-op; clearing
        // the field keeps a later call from closing the same client twice.
        if (tcpClient != null) {
            tcpClient.Close();
            tcpClient= null;
        }
    }

    protected override void ReadStream(CancellationToken token) {
        // Uses H264FrameDecoder so that NAL units pass through FilteringNaluStreamParser; decoded
        // frames reach OnFrameDecoded through the event.
        decoder = new H264FrameDecoder(ByteRefFactory);
        decoder.FrameDecoded += OnFrameDecoded;

        var reader = ChunkReaderFactory.Create<ChunkReader2>(ChunkSource);

        // The token is checked only between chunks, so the loop exits after the current ReadChunk
        // returns. Each chunk is processed with caching off and with the validator built in the
        // constructor.
        while (!token.IsCancellationRequested) {
            var chunk = reader.ReadChunk(token);
            decoder.ProcessChunk(chunk, useCaching: false, parser: h264Parser);
        }
    }

    protected override IChunkSource CreateChunkSource() {
        // The same start code is passed as both the opening and the closing marker, with
        // IncomingBorder.Size; networkStream must already be connected when this runs.
        return new BorderPattern(networkStream, NaluStreamParser.StartCode, NaluStreamParser.StartCode, IncomingBorder.Size);
    }
}
/// <summary>
/// Differs from ArchiveFrameDecoder only in the NALU parser it creates.
/// </summary>
internal class H264FrameDecoder : ArchiveFrameDecoder {
    
    public H264FrameDecoder(IBytesMemoryManager memoryManager) : base(memoryManager) {}

    protected override NaluStreamParser CreateNaluParser(bool useValidation) {
        // The parser shares this decoder's memory manager and reports every rejected unit to
        // OnInvalidData.
        FilteringNaluStreamParser parser = new FilteringNaluStreamParser(ByteRefFactory, OnInvalidData);
        return parser;
    }
}
/// <summary>
/// Decides whether to accept a NAL unit from its first byte alone, and calls the handler given at
/// construction each time it rejects one.
/// </summary>
internal class FilteringNaluStreamParser : NaluStreamParser {
    private readonly Action onInvalidData;
    public FilteringNaluStreamParser(IBytesMemoryManager memoryManager, Action invalidDataHandler) : base(memoryManager) {
        onInvalidData= invalidDataHandler;
    }

    protected override bool IsValidNalu(byte[] buffer, int offset, int length) {
        // A unit whose byte at offset equals 102 is rejected after the handler runs. Any other
        // value, for example 101 or 103, is accepted.
        if (buffer[offset] == 102) {
            onInvalidData();
            return false;
        }
        return true;
    }
}
/// <summary>
/// Uses the same connect, fallback and read-loop sequence as the H.264 provider, but requests JPEG
/// with a frame rate and splits the stream on image start and end markers.
/// </summary>
internal class JpegFrameProvider : FrameProviderBase2 {
    private ArchiveFrameDecoder decoder;
    
    protected TcpClient tcpClient;
    protected Stream networkStream;
    /// <summary>
    /// A single ChunkForwarder, passed as the parser for every chunk in ReadStream.
    /// </summary>
    private readonly EncoderSettings jpegParser = new ChunkForwarder();
    
    public JpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

	private string GetFallbackRequest()
    {
        // framerate is 30 when the camera's own frame-rate setting is used, and LiveFrameRate
        // otherwise; for example, a LiveFrameRate of 12 gives encode=jpeg&framerate=12.
        if (subParams.IsUsingCamFrameRateSetting)
        {
            return string.Format("GET /api/video?encode=jpeg&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
        }
        else
        {
            return string.Format("GET /api/video?encode=jpeg&framerate=" + subParams.LiveFrameRate.ToString() + " HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
        }
    }

    private string GetChannelRequest()
    {
        // The channel suffix is (1) for FirstVideoChannel and (2) otherwise, combined with the
        // same frame-rate choice as the fallback. For example, a second channel with a
        // LiveFrameRate of 10 gives encode=jpeg(2)&framerate=10.
        if (subParams.StreamType == StreamTypes.FirstVideoChannel)
        {
            if (subParams.IsUsingCamFrameRateSetting)
            {
                return string.Format("GET /api/video?encode=jpeg(1)&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
            }
            else
            {
                return string.Format("GET /api/video?encode=jpeg(1)&framerate=" + subParams.LiveFrameRate.ToString() + " HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
            }
        }
        else
        {
            if (subParams.IsUsingCamFrameRateSetting)
            {
                return string.Format("GET /api/video?encode=jpeg(2)&framerate=30 HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
            }
            else
            {
                return string.Format("GET /api/video?encode=jpeg(2)&framerate=" + subParams.LiveFrameRate.ToString() + " HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
            }
        }
    }
	
    protected override bool TryOpenStream(CancellationToken token) {
        SetDefaultPort(80);
        if (TryConnect(GetChannelRequest()))
            return true;

        // Closes the refused connection before the fallback attempt opens a new one.
        CloseConnection();
        return TryConnect(GetFallbackRequest());
    }

    /// <summary>
    /// Пытаемся подключиться к камере со строкой доступа в качестве параметра
    /// </summary>
    private bool TryConnect(string request) {
        tcpClient= SocketFactory.CreateTcpClient(conParams.IsNarrow, conParams.IsIpv6Enabled);
        tcpClient.Connect(HostAddress, controlPort);
        
        networkStream= tcpClient.GetStream();
        Byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(request);

        networkStream.Write(requestBytes, 0, requestBytes.Length);
        var retVal= TcpCloser.ReadHttpResponse(networkStream);

        // Applies the same 200 OK test and logging as the H.264 provider; a false result makes
        // TryOpenStream fall back.
        if (!System.Text.RegularExpressions.Regex.IsMatch(retVal, @"200\s*OK")) {
            Logger.Write("Request: " + request);

            if (string.IsNullOrEmpty(retVal)) {
                Logger.Write("Invalid request for video stream");
            } else {
                Logger.Write("Reply to request: " + retVal);
            }
            return false;
        }

        return true;
    }

    protected override void CloseConnection() {
        if (tcpClient != null) {
            tcpClient.Close();
            tcpClient= null;
        }
    }

    protected override void ReadStream(CancellationToken token) {
        // A plain ArchiveFrameDecoder is used here, and chunks are processed with caching on,
        // unlike the H.264 path.
        decoder = new ArchiveFrameDecoder(ByteRefFactory);
        decoder.FrameDecoded += OnFrameDecoded;

        var reader = ChunkReaderFactory.Create<ChunkReader2>(ChunkSource);

        while (!token.IsCancellationRequested) {
            var chunk = reader.ReadChunk(token);
            decoder.ProcessChunk(chunk, useCaching: true, parser: jpegParser);
        }
    }

    protected override IChunkSource CreateChunkSource() {
        // Chunks are bounded by distinct JPEG start-of-image and end-of-image markers with
        // IncomingBorder.End, whereas the H.264 and MPEG-4 providers use one start code for both
        // ends with IncomingBorder.Size.
        return new BorderPattern(networkStream, JpegMarkers.StartOfImage, JpegMarkers.EndOfImage, IncomingBorder.End);
    }
}
