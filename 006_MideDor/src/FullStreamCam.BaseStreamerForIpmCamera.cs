/*
 * Opens a camera session through B2StreamClient and turns its callbacks into frames. OpenStream
 * gives the stream fresh ids and zeroed timestamps, and it picks video-only or video-and-audio
 * from the sound setting. PlaybackLoop hands the two data handlers to the client, and ClearSources
 * closes the client and drops it. OpenStream must run first, because PlaybackLoop and the handlers
 * use the client it creates.
 */
using System;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.RealTimeFrameProviding;
using MideDor.DevCon.Melradex.Cameras.Melradex.Models.Melradex_IPMCam.Video;

public abstract class MjpegStreamBase8 : FrameProviderBase3
{
    protected B2StreamClient cameraClient;

    public MjpegStreamBase8(ConnectionParameters conParams, SubStreamParameters subParams) :
        base(conParams, subParams)
    {
    }

    protected override bool OpenStream(System.Threading.CancellationToken token)
    {
        // New ids with timestamps reset to zero make each reopened session a separate stream.
        this.StreamId = System.Guid.NewGuid();
        this.FrameTimestamp = 0;

        this.MetadataStreamId = System.Guid.NewGuid();
        this.MetadataTimestamp = 0;

        if (this.conParams.IsSoundOn)
        {
            cameraClient = new B2StreamClient(
                Credentials2,
                host,
                port,
                conParams.IsNarrow,
                B2StreamType.VideoAndAudio,
                "4",
                conParams.IsIpv6Enabled);
        }
        else
        {
            cameraClient = new B2StreamClient(
                Credentials2,
                host,
                port,
                conParams.IsNarrow,
                B2StreamType.VideoOnly,
                "4",
                conParams.IsIpv6Enabled);
        }

        // The result of OpenSession is the success value handed back to the base class.
        return cameraClient.OpenSession();
    }

    protected override void ClearSources()
    {
        try
        {
            if (cameraClient != null)
            {
                cameraClient.CloseConnection();
                cameraClient = null;
            }
        }
        catch (Exception ex)
        {
            // The field is cleared even when closing fails, so a repeat call skips the dead
            // client, and the exception is still rethrown to the caller.
            cameraClient = null;
            throw;
        }
    }

    protected override void PlaybackLoop(System.Threading.CancellationToken token)
    {
        this.cameraClient.StartReceiving(OnVideoData,
            OnAudioData, token);
    }

    private void OnVideoData(Byte[] data)
    {
        if (data == null || data.Length == 0) return;

        // Only buffers that start with the JPEG start-of-image marker FF D8 become frames, and
        // anything else is dropped.
        if (data[0] == 0xff && data[1] == 0xD8)
        {
            // PublishRawFrame only stamps the frame's time; PushFrame then hands the same object on
            // with the bytes set.
            var frame = new RawMJPEGFrame();
            PublishRawFrame(frame);
            frame.UndecodedRefData = ReferencedBytesFactory.CreateReferencedBytesFrom(data);
            PushFrame(frame);
        }
    }

    private void OnAudioData(Byte[] data)
    {
        if (data == null || data.Length == 0) return;

        // Audio is dropped while sound is off, even if the client still delivers some.
        if (this.conParams.IsSoundOn)
        {
            var bytes = ReferencedBytesFactory.CreateReferencedBytesFrom(data);

            // The format arguments are fixed constants and are not read from the camera.
            var pcm = new RawPCMFrame(bytes, 8000, 16, 1, default(GBitOrder));
            PublishRawFrame(pcm);
            PushFrame(pcm);
        }
    }
}
