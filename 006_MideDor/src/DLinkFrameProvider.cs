/*
 * Reads an HTTP multipart video stream. After the base loop has set up the frame assembler, it
 * pulls chunks from an HttpMultipartParser bound to frameSource and hands each one to PushChunk
 * while the loop condition holds and no cancellation is requested.
 */
using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Utils;
using Basic.Data;

class DLinkFrameProvider : DLinkFrameProviderBase
{
    public DLinkFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void PlaybackLoop(CancellationToken cancelToken)
    {
        base.PlaybackLoop(cancelToken);

        HttpMultipartParser reader = new HttpMultipartParser();
        ((IParser)reader).InitializeParameters(frameSource);

        while (!isRunning && !cancelToken.IsCancellationRequested)
        {
            ByteDataChunk chunk = reader.ReadChunk(cancelToken);
            PushChunk(chunk);
        }
    }

    protected override ChunkParser CreateRtpParser()
    {
        HttpParserSettings headers = new HttpParserSettings();

        // Uses the response stream and headers of the session created in OpenStream, so it must
        // not run before that session exists.
        return new ParserConfigurationStore(_videoRequestHttpHeader.ResponseStream, _videoRequestHttpHeader.ResponseHeaders, headers);
    }
}
