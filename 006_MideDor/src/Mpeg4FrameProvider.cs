/*
 * Opens an HTTP MPEG-4 stream from a device and feeds it to a frame decoder. TryOpenStream first
 * requests mpeg4(2), then closes that connection and retries with a plain mpeg4 request if the
 * reply lacks "200 OK". CreateChunkSource wraps the connected stream, splitting it on the MPEG-4
 * start code. ReadStream hands each chunk to a new ArchiveFrameDecoder, with caching on, until the
 * token is cancelled.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Video;
using Gardalor.Frames.Video.YuvStreaming;
using Basic.BinaryValueConversion;
using Basic.Data;
using Gardalor.RealTimeFrameProviding;
using Gardalor.IpDevices;
using System.Text.RegularExpressions;
using Gardalor.Diagnostics.Logging;
using Mpeg4 = Gardalor.Frames.Video.Mpeg4;
using Gardalor.Drawing.Imaging;
using Gardalor.Frames.Video.VideoFrameProviders;
using Basic.Parsing;
using Basic.Parsing.TransportLevel;
using Basic.Parsing.TransportLevel.Chunks;
using Basic.Parsing.TransportLevel.Parser;
using Basic.Parsing.TransportLevel.Parser.Utils;
using Basic.Parsing.TransportLevel.Pattern;

internal class Mpeg4FrameProvider : FrameProviderBase2 {
    private ArchiveFrameDecoder decoder;
    /// <summary>
    /// A single ChunkBuffer, passed as the parser for every chunk in ReadStream.
    /// </summary>
    private readonly EncoderSettings mpeg4Parser = new ChunkBuffer();
    
    protected TcpClient tcpClient;
    protected Stream networkStream;

    public Mpeg4FrameProvider(ConnectionParameters conParams, SubStreamParameters subParams) : base(conParams, subParams) {
    }
    
	private string GetFallbackRequest() {
	    // The plain mpeg4 request without a channel suffix, used only after the mpeg4(2) request
	    // is refused.
	    return string.Format("GET /api/video?encode=mpeg4 HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
	}
	
	private string GetChannelRequest() {
        // Requests mpeg4(2) for every stream type, whereas the H.264 and JPEG providers choose (1)
        // or (2) by stream type.
        return string.Format("GET /api/video?encode=mpeg4(2) HTTP/1.1\r\nHost: {0}\r\n\r\n", HostAddress);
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

        // Any reply that does not contain 200, followed by optional whitespace and OK, counts as a
        // refusal; the request is logged, and then either the reply or an invalid-request note if
        // the reply is empty.
        if (!Regex.IsMatch(retVal, @"200\s*OK")) {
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
        // A new decoder is created on each ReadStream call, and its decoded frames go to
        // OnFrameDecoded.
        decoder = new ArchiveFrameDecoder(ByteRefFactory);
        decoder.FrameDecoded += OnFrameDecoded;

        var reader = ChunkReaderFactory.Create<ChunkReader2>(ChunkSource);

        while (!token.IsCancellationRequested) {
            var chunk = reader.ReadChunk(token);
            decoder.ProcessChunk(chunk, useCaching: true, parser: mpeg4Parser);
        }
    }

    protected override IChunkSource CreateChunkSource() {
        // The MPEG-4 start code marks both ends of a chunk and is passed with IncomingBorder.Size;
        // networkStream must come from a successful TryConnect.
        return new BorderPattern(networkStream, Mpeg4Markers.StartCode, Mpeg4Markers.StartCode, IncomingBorder.Size);
    }
}
