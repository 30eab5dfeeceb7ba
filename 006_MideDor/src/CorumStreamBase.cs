/*
 * Abstract base for the device's video providers. InitializeStreams uses the Host, Port and
 * ContentBase that a subclass must set first; it builds the reader, enables motion detection
 * through a poller and starts the reader. SubscribeToSources creates the frame assembler, feeds it
 * two fixed chunks and attaches the reader callbacks. Video chunks go to the assembler, motion
 * chunks go to the poller only when enabled, and audio chunks are accepted and discarded.
 * ReleaseStreams stops and drops the reader.
 */
using System;
using System.Windows;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;

public abstract class CorumStreamBase : FrameProviderBase9
{
    private FrameAssembler3 frameAssembler;
    protected VideoStreamReader videoStream;
    protected AudioHeader audioInfo;
    protected MotionDetectionPoller motionDetector;

    /// <summary>
    /// Holds the result of EnableMotionDetection; OnMotionChunk forwards nothing while it is false.
    /// </summary>
    private bool motionDetectionEnabled;
    /// <summary>
    /// One codec context is shared by every submission to the assembler.
    /// </summary>
    private readonly IFrameContext frameContext = new RawVideoCodec();

    public CorumStreamBase(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected override bool InitializeStreams()
    {
        if (conParams.IsSoundOn)
        {
            videoStream = new VideoStreamReader(
                CameraCredentials,
                Host,
                Port,
                ContentBase,
                conParams.IsNarrow,
                MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoAndAudio,
                new byte[] { 0x01, 0x03, 0x02 });
        }
        else
        {
            videoStream = new VideoStreamReader(
                CameraCredentials,
                Host,
                Port,
                ContentBase,
                conParams.IsNarrow,
                MideDor.DevCon.Vidigi.Basic.Video.VdgStreamType.VideoOnly,
                new byte[] { 0x01, 0x03, 0x02 });
        }

        motionDetector =
            new MotionDetectionPoller(CameraCredentials,
                Host, Port,
                OnMotionDetected, OnMotionCleared);
        // Motion detection is enabled before the reader starts; if enabling fails, the stream
        // still opens.
        this.motionDetectionEnabled = this.motionDetector.EnableMotionDetection();


        return this.videoStream.Start();
    }

    protected override void ReleaseStreams()
    {
        try
        {
            if (videoStream != null)
            {
                videoStream.Stop();
                videoStream = null;
            }
        }
        catch (Exception)
        {
            videoStream = null;
            // If Stop throws, the reader is still dropped before the exception is rethrown, so the
            // next start builds a new one.
            throw;
        }
    }

    protected override void SubscribeToSources()
    {
        frameAssembler = new FrameAssembler3(ReferencedBytes);
        frameAssembler.FrameReceived += OnVideoFrame;

        byte[] chunk1 = new byte[] { 0x00, 0x00, 0x01, 0xB0, 0x01 };
        byte[] chunk2 = new byte[] { 0x00, 0x00, 0x01, 0xB5, 0x09 };

        // The fixed chunks are submitted before the handlers are attached, so they reach the
        // assembler ahead of any video data.
        this.frameAssembler.Submit(chunk1, 0, chunk1.Length, true, frameContext);
        this.frameAssembler.Submit(chunk2, 0, chunk2.Length, true, frameContext);

        videoStream.SetHandlers(
            OnVideoChunk,
            OnAudioChunk,
            OnAudioHeaderChunk,
            OnMotionChunk
            );
    }

    private void OnVideoChunk(Basic.Data.ByteDataChunk b)
    {
        this.frameAssembler.Submit(b, true, frameContext);
    }

    private void OnAudioChunk(Basic.Data.ByteDataChunk b)
    {

    }

    private void OnAudioHeaderChunk(Basic.Data.ByteDataChunk b)
    {

    }

    private void OnMotionChunk(Basic.Data.ByteDataChunk b)
    {
        // Motion data is forwarded only when both the connection setting and the device-side
        // enable succeeded.
        if (!conParams.IsCamMDEnabled || !this.motionDetectionEnabled)
        {
            return;
        }
        this.motionDetector.NotifyMotion(new ChunkSegment(b.Buffer, b.BeginOffset, b.Length));
    }
}
