/*
 * Reads a legacy HTTP chunked stream and routes each chunk by its content type. Chunks whose type
 * contains image go to a video decoder, checked by an H.264 NAL unit codec. Chunks whose type
 * contains wav go to an audio dispatcher with the G711UCodec. Decoded frames leave through
 * PushFrame for video and PushSecondaryFrame for sound.
 */
using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.Threading;
using Basic.Data;
using Basic.Utils.Network;

public abstract class IpCamHttpStreamBase : LegacyHttpCameraStream
{
    private readonly VideoCodec2 nalUnitValidator;
    private VideoStreamDecoder videoFrameSource;
    private AudioFrameDispatcher soundFrameSource;

    private readonly CodecBase audioCodec = new G711UCodec();
    protected IpCamHttpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // The usenalunitvalidation additional parameter defaults to false when it is absent.
        bool useValidation = GetAdditionalParam("usenalunitvalidation", false);
        nalUnitValidator = new H264VideoCodec(useValidation);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Both frame sources are rebuilt on every PlaybackLoop call, and their handlers are
        // attached before the first chunk is read, so no submitted frame goes without a
        // subscriber.
        videoFrameSource = new VideoStreamDecoder(memoryManager);
        videoFrameSource.FrameReceived += PushFrame;
        soundFrameSource = new AudioFrameDispatcher(memoryManager);
        soundFrameSource.FrameReceived += PushSecondaryFrame;


        LegacyHttpParser chunkReader = new LegacyHttpParser(stream);

        while (!isRunning && !cancellationToken.IsCancellationRequested)
        {
            ByteDataChunk chunk = chunkReader.ReadChunk(cancellationToken);
            // The checks run in order, so a content type containing both words counts as video.
            // Chunks matching neither are read and dropped.
            if (chunkReader.ContentType.Contains("image"))
                videoFrameSource.Submit(chunk, true, nalUnitValidator);
            else if (chunkReader.ContentType.Contains("wav"))
                soundFrameSource.PushPayload(chunk, audioCodec);
        }
    }
}
