/*
 * Base for streams whose video arrives as JPEG chunks. OpenStream runs after a subclass has set
 * Host, Port and ContentBase; it optionally starts a motion detector and then connects a
 * VideoStreamReader. ConfigureHandlers uses that reader, so it must come after OpenStream, and it
 * routes video chunks through a frame assembler whose finished frames reach OnVideoFrame. Audio
 * and extra chunks are dropped, and motion chunks reach the detector only when it started.
 */
using System;

public abstract class MotionAwareCameraStream : FrameProviderBase9
{
    private FrameAssembler3 frameAssembler;

    protected VideoStreamReader VideoClient;

    protected AudioHeader Buffer;

    protected MotionDetector Motion;

    private bool isMotionDetectorStarted;

    private readonly IFrameContext frameContext = new JpegVideoCodec();

    public MotionAwareCameraStream(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
    }

    protected override bool OpenStream()
    {
        if (conParams.IsCamMDEnabled)
        {
            Motion = new MotionDetector(CameraCredentials, Host, Port, OnMotionDetected, OnMotionEnded);
            // The Start result is kept so OnMotionChunk can skip processing when the detector
            // failed to start; that failure does not fail OpenStream.
            isMotionDetectorStarted = Motion.Start();
        }
        if (conParams.IsSoundOn)
        {
            VideoClient = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio, new byte[]
            {
                4
            });
        }
        else
        {
            VideoClient = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly, new byte[]
            {
                4
            });
        }
        return VideoClient.Connect();
    }

    protected override void DisposeSource()
    {
        try
        {
            if (VideoClient != null)
            {
                VideoClient.Disconnect();
                VideoClient = null;
            }
        }
        catch (Exception)
        {
            // The reference is cleared even when Disconnect throws, so a repeated dispose does not
            // call Disconnect on the same reader again, and the exception still propagates.
            VideoClient = null;
            throw;
        }
    }

    protected override void ConfigureHandlers()
    {
        frameAssembler = new FrameAssembler3(ReferencedBytes);
        frameAssembler.FrameReceived += OnVideoFrame;
        VideoClient.SetHandlers(OnVideoChunk, OnAudioChunk, OnExtraChunk, OnMotionChunk);
    }

    private void OnVideoChunk(Basic.Data.ByteDataChunk chunk)
    {
        frameAssembler.Submit(chunk, true, frameContext);
    }

    private void OnAudioChunk(Basic.Data.ByteDataChunk chunk)
    {
    }

    private void OnExtraChunk(Basic.Data.ByteDataChunk chunk)
    {
    }

    private void OnMotionChunk(Basic.Data.ByteDataChunk chunk)
    {
        if (conParams.IsCamMDEnabled && isMotionDetectorStarted)
        {
            Motion.Process(new ChunkSegment(chunk.Buffer, chunk.BeginOffset, chunk.Length));
        }
    }
}
