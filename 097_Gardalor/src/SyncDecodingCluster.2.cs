/*
 * Pairs a sound and a video FrameDecodingChannel, each with one subscriber handle registered under
 * the same section id. The video handle is exposed as the primary output and the sound handle as
 * the secondary output. Frames the base routes to EnqueueVideoFrame or EnqueueSoundFrame are
 * decoded directly by the matching channel. Dispose runs its cleanup once, releasing both writers
 * before both channels, and is also reached from the finalizing hook.
 */
using System;
using Gardalor;
using Gardalor.Config;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

public class SyncDecodingCluster : FrameDecoderBase, IDisposable, IFrameDecoder
{
    private readonly FrameDecodingChannel _soundChannel;
    private readonly DecodingSubscriberHandle _videoWriter;
    private readonly FrameDecodingChannel _videoChannel;
    private readonly DecodingSubscriberHandle _soundWriter;

    private volatile bool _disposed;
    /// <summary>
    /// One id per cluster, shared by both consumer requests.
    /// </summary>
    private readonly Guid _sectionId = Guid.NewGuid();

    public SyncDecodingCluster(DecodersFactory decodersFactory, IChannelsConfigReader channelsConfigReader, bool forceUseAltVideoDecoder = false)
    {
        _soundChannel = new FrameDecodingChannel(decodersFactory, channelsConfigReader, ChannelStreamTypes.Sound);
        _soundWriter = _soundChannel.GetFrameWriter(new ConsumerRequest(
            _sectionId, VideoRequiredTypes.DirectManagedBgr24, 1));  //звук возьмём свой

        _videoChannel = new FrameDecodingChannel(decodersFactory, channelsConfigReader, ChannelStreamTypes.Video);
        // Only the video request carries forceUseAltVideoDecoder.
        _videoWriter = _videoChannel.GetFrameWriter(new ConsumerRequest(
         _sectionId, VideoRequiredTypes.DirectManagedBgr24, 1)
         { SubscriberParams = { ForceUseAltVideoDecoder = forceUseAltVideoDecoder }});  //видео возьмём тоже своё
    }

    protected override void OnFinalizing()
    {
        // Exceptions are logged instead of thrown because this runs on the finalizing path.
        try
        {
            Dispose();
        }
        catch (Exception e)
        {
            ErrorLog.LogError(e, "Error in SyncDecodingCluster destructor");
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            // Setting the flag first turns a repeat call, such as an explicit Dispose followed by
            // finalization, into a no-op.
            _disposed = true;

            // Writers are released before the channels they were obtained from.
            _soundWriter.Dispose();
            _videoWriter.Dispose();
            _soundChannel.Dispose();
            _videoChannel.Dispose();
            // After explicit cleanup, the finalizing hook no longer needs to run.
            GC.SuppressFinalize(this);
        }
    }

    protected override DecodingSubscriberHandle PrimaryOutput
    {
        get { return _videoWriter; }
    }

    protected override DecodingSubscriberHandle SecondaryOutput
    {
        get { return _soundWriter; }
    }

    protected override void EnqueueVideoFrame(FrameRef fr)
    {
        this._videoChannel.EnqueueFrame(fr);
    }

    protected override void EnqueueSoundFrame(FrameRef fr)
    {
        this._soundChannel.EnqueueFrame(fr);
    }
}
