using System.Threading;

using Gardalor.RealTimeFrameProviding;
using Gardalor.Config;
using Gardalor.EventFraming;
using Gardalor.Frames;
using Gardalor.Frames.Video;

using Basic.Utils;
using Basic.Data;

/// <summary>
/// Reads chunks from the open HTTP session and passes them to the frame assembler until a stop or
/// cancellation.
/// </summary>
class DLinkFrameProvider : DLinkFrameProviderBase
{
    public DLinkFrameProvider(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override void ReceiveFrames(CancellationToken cancelToken)
    {
        // Has to run first so the assembler exists before the first PushChunk.
        base.ReceiveFrames(cancelToken);

        ChunkReader2 reader = ServiceLocator.Resolve<ChunkReader2>(_provider);

        // The flag and the token are checked only between chunks. A blocked ReadChunk ends only
        // through the token it is given.
        while (!_stopRequested && !cancelToken.IsCancellationRequested)
        {
            ByteDataChunk chunk = ((ChunkReader3)reader).ReadChunk(cancelToken);
            PushChunk(chunk);
        }
    }

    protected override TransportPattern CreateProvider()
    {
        ArecontRequestHeaders headers = new ArecontRequestHeaders();

        return new ArecontTransport(_videoRequestHttpHeader.GetStream(), _videoRequestHttpHeader.GetAddress(), headers);
    }
}
