using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

internal class HttpMjpegFrameProvider : FrameProviderBase7
{
    private AlarmSession _session;
    private VideoFrameSource _frameSource;

    private readonly CameraSettings
        _frameBuffer = new FrameBuffer6();

    public HttpMjpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool Connect(CancellationToken cts)
    {
        SetDefaultPort(80);
        // The MJPEG path is fixed; the port becomes 80 only where none was configured.
        Path2 = "/mjpeg.cgi";

        var unknownParameters = new ArecontAuthOptions();
        unknownParameters.SetEnabled(true);

        _session = new AlarmSession(host,
            port, Path2, Credentials2,
            ConnectionHelper.IsSecureConnectionEnabled(conParams), unknownParameters,
            GetSessionSettings());
        // The session must be open before the frame parser is created, because CreateFrameParser
        // reads its response stream and content type.
        _session.Open();
        return true;
    }

    protected override void ReceiveFrames(CancellationToken cts)
    {
        _frameSource = new VideoFrameSource(ReferencedBytesFactory);
        // Frames leave only through OnVideoFrame, so the handler is attached before any chunk is
        // processed.
        _frameSource.FrameReady +=
            OnVideoFrame;

        var parser = new ChunkReader2();
        ((IChunkReaderInit) parser).InitializeParameters(ParserParameters);

        while (!cts.IsCancellationRequested)
        {
            var chunk = parser.ReadChunk(cts);
            // An empty or null chunk ends reception with an exception instead of looping on no
            // data, so the base class can handle the broken stream.
            if (chunk == null || chunk.Length <= 0)
                throw new Exception("HTTP_TDP_FrameReceiver. Парсер возвратил пустой массив.");

            HandleChunk(chunk);
        }
    }

    private void HandleChunk(ByteDataChunk chunk)
    {
        _frameSource.ProcessChunk(chunk, true,
            _frameBuffer);
    }

    protected override void Disconnect()
    {
        // Closing the session also ends the stream that the parser reads.
        _session.Close();
    }

    protected override TransportPattern CreateFrameParser()
    {
        return new ArecontTransport(_session.GetResponseStream(),
            _session.GetContentType(), null);
    }
}
