using System;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Frames.Video;
using System.Threading;
using Basic.Data;
using Basic.Utils.Network;

/// <summary>
/// Reads an HTTP chunk stream and routes image chunks to video and WAV chunks to audio.
/// </summary>
public abstract class IpCamHttpStreamBase : LegacyHttpCameraStream
{
    private readonly CameraSettings nalUnitValidator;
    private VideoFrameSource videoFrameSource;
    private SoundFrameSource soundFrameSource;

    private readonly AudioCodec audioCodec = new G711UCodec();
    protected IpCamHttpStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
        // NAL unit validation is off unless the "usenalunitvalidation" setting enables it.
        bool useValidation = GetBoolSetting("usenalunitvalidation", false);
        nalUnitValidator = new NalUnitValidator(useValidation);
    }

    protected override void PlaybackLoop(CancellationToken cancellationToken)
    {
        // Sources are built per read loop, so each reconnect starts with fresh frame state.
        videoFrameSource = new VideoFrameSource(memoryManager);
        videoFrameSource.FrameReady += new Action<RawVideoFrame>(OnVideoFrame);
        soundFrameSource = new SoundFrameSource(memoryManager);
        soundFrameSource.FrameReady += new Action<Gardalor.Frames.Sound.RawSoundFrame>(OnSoundFrame);


        ChunkReader chunkReader = new ChunkReader(dataStream);

        while (!isStopping && !cancellationToken.IsCancellationRequested)
        {
            ByteDataChunk chunk = chunkReader.ReadChunk(cancellationToken);
            // Routing relies on the content type of the current chunk; chunks of other types are
            // read and dropped.
            if (chunkReader.GetContentType().Contains("image"))
                videoFrameSource.ProcessChunk(chunk, true, nalUnitValidator);
            else if (chunkReader.GetContentType().Contains("wav"))
                soundFrameSource.ProcessChunk(chunk, audioCodec);
        }
    }
}
