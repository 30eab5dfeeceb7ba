/*
 * Reads an MJPEG stream from /mjpeg.cgi over an AlarmSession and hands its chunks to a decoder.
 * OpenStream builds and opens the session, which CreateRtpParser and ClearSources later use, so it
 * must run first. PlaybackLoop connects the decoder's FrameReceived to OnVideoFrame and then reads
 * chunks until cancellation. Each chunk is submitted together with the shared _frameBuffer codec.
 */
using System;
using System.Threading;
using Gardalor.Frames;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

internal class HttpMjpegFrameProvider : CameraStreamBase
{
    private AlarmSession _session;
    private VideoStreamDecoder _frameSource;

    /// <summary>
    /// A single codec instance, passed with every chunk submitted to the decoder.
    /// </summary>
    private readonly VideoCodec2
        _frameBuffer = new PlainVideoCodec();

    public HttpMjpegFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool OpenStream(CancellationToken cts)
    {
        SetServerAndPort(80);
        auxiliaryText = "/mjpeg.cgi";

        var unknownParameters = new ArecontAuthOptions();
        unknownParameters.SetEnabled(true);

        _session = new AlarmSession(ipAddress,
            port, auxiliaryText, credentials,
            ConnectionHelper.IsSecureConnectionEnabled(conParams), unknownParameters,
            GetSessionSettings());
        // The session must be open before the frame parser is created, because CreateRtpParser
        // reads its response stream and content type.
        _session.Open();
        // Returns true unconditionally; a failure here shows up only as an exception from the
        // session.
        return true;
    }

    protected override void PlaybackLoop(CancellationToken cts)
    {
        _frameSource = new VideoStreamDecoder(memoryManager);
        _frameSource.FrameReceived +=
            OnVideoFrame;

        var parser = new ChunkReader2();
        ((IParser) parser).InitializeParameters(frameSource);

        while (!cts.IsCancellationRequested)
        {
            var chunk = parser.ReadChunk(cts);
            // A null or empty chunk ends playback by throwing out of the loop rather than being
            // skipped.
            if (chunk == null || chunk.Length <= 0)
                throw new Exception("HTTP_TDP_FrameReceiver. Парсер возвратил пустой массив.");

            HandleChunk(chunk);
        }
    }

    private void HandleChunk(ByteDataChunk chunk)
    {
        _frameSource.Submit(chunk, true,
            _frameBuffer);
    }

    protected override void ClearSources()
    {
        _session.Close();
    }

    protected override ParserParameters CreateRtpParser()
    {
        return new ArecontTransport(_session.GetResponseStream(),
            _session.GetContentType(), null);
    }
}
