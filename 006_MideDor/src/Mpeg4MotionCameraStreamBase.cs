/*
 * Base for streams whose video arrives as MPEG-4 chunks. OpenStream runs after a subclass sets
 * Host, Port and ContentBase; it optionally starts a motion detector and connects a
 * VideoStreamReader. ConfigureHandlers must follow it: it creates the frame assembler, seeds it
 * with two fixed header byte sequences, and only then installs the reader callbacks, so the
 * headers precede any camera data. Assembled frames go to OnVideoFrame, and audio and extra chunks
 * are dropped.
 */
using System;

public abstract class Mpeg4MotionCameraStreamBase : FrameProviderBase9
{
    private FrameAssembler3 frameAssembler;

    protected VideoStreamReader VideoClient;

    /// <summary>
    /// Set to the three-byte prefix 0, 0, 1 by the constructor; being protected, it is available to
    /// derived classes.
    /// </summary>
    protected byte[] StartCode;

    protected MotionDetector Motion;

    private bool isMotionDetectorStarted;

    /// <summary>
    /// The same frame context instance is passed to every Submit call, both for the seeded headers
    /// and for each video chunk.
    /// </summary>
    private readonly IFrameContext chunkPool = new RawVideoCodec();

    public Mpeg4MotionCameraStreamBase(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams, Gardalor.RealTimeFrameProviding.SubStreamParameters subParams) : base(conParams, subParams)
    {
        StartCode = new byte[3]
        {
            0,
            0,
            1
        };
    }

    protected override bool OpenStream()
    {
        if (conParams.IsCamMDEnabled)
        {
            Motion = new MotionDetector(CameraCredentials, Host, Port, OnMotionDetected, OnMotionEnded);
            isMotionDetectorStarted = Motion.Start();
        }
        if (conParams.IsSoundOn)
        {
            VideoClient = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio, new byte[]
            {
                1,
                3,
                2
            });
        }
        else
        {
            VideoClient = new VideoStreamReader(CameraCredentials, Host, Port, ContentBase, conParams.IsNarrow, MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly, new byte[]
            {
                1,
                3,
                2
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
            VideoClient = null;
            throw;
        }
    }

    protected override void ConfigureHandlers()
    {
        frameAssembler = new FrameAssembler3(ReferencedBytes);
        frameAssembler.FrameReceived += OnVideoFrame;
        byte[] sequenceHeader = new byte[5]
        {
            0,
            0,
            1,
            176,
            1
        };
        byte[] objectHeader = new byte[5]
        {
            0,
            0,
            1,
            181,
            9
        };
        // Both seeded sequences start with the 0, 0, 1 prefix held in StartCode. They are
        // submitted before SetHandlers, so the assembler sees them ahead of the first chunk from
        // the camera.
        frameAssembler.Submit(sequenceHeader, 0, sequenceHeader.Length, true, chunkPool);
        frameAssembler.Submit(objectHeader, 0, objectHeader.Length, true, chunkPool);
        VideoClient.SetHandlers(OnVideoChunk, OnAudioChunk, OnExtraChunk, OnMotionChunk);
    }

    private void OnVideoChunk(Basic.Data.ByteDataChunk chunk)
    {
        frameAssembler.Submit(chunk, true, chunkPool);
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
