/*
 * Turns per-channel video frames, sound frames and motion events into channel-tagged events raised
 * through the base stream class. Video decoders and sound dispatchers are created on first request
 * for a channel index and cached in two dictionaries. Each new source has its FrameReceived wired
 * to a Raise method with that index captured, so its frames come back tagged with the right
 * channel. ClearSources empties both caches, so the next Get call for an index builds and wires a
 * fresh source.
 */
using System.Collections.Generic;
using System.Windows;

using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices;
using Gardalor.IpDevices.Events;
using Gardalor.RealTimeFrameProviding;

using Basic.Device.MultiChanneling;

public abstract class FrameSourceDevice : CameraStreamBase
{
    /// <summary>
    /// Holds one dispatcher per channel index; entries are added only by GetSoundSource and removed
    /// only by ClearSources.
    /// </summary>
    private readonly Dictionary<int, AudioFrameDispatcher> soundSources = new Dictionary<int, AudioFrameDispatcher>();
    private readonly Dictionary<int, VideoStreamDecoder> videoSources = new Dictionary<int, VideoStreamDecoder>();

    protected FrameSourceDevice(ConnectionParameters conParams, SubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected FrameSourceDevice(ConnectionParameters conParams, ArchiveSubStreamParameters subParams)
        : base(conParams, subParams)
    {
    }

    protected FrameSourceDevice(ConnectionParameters conParams, SubStreamParameters[] subParams)
        : base(conParams, subParams)
    {
    }

    protected void RaiseVideoFrame(int channelIndex, RawFrame frame)
    {
        // The stream type comes from a base-class helper rather than from the caller; use the
        // overload below to pass it explicitly.
        this.RaiseNewRawFrameEvent(new ChannelRawFrameEventArgs(channelIndex, this.GetChannelStreamTypeAccordingToStreamType(), frame));
    }

    protected void RaiseVideoFrame(int channelIndex, ChannelStreamTypes streamType, RawFrame frame)
    {
        this.RaiseNewRawFrameEvent(new ChannelRawFrameEventArgs(channelIndex, streamType, frame));
    }
    
    protected void RaiseSoundFrame(int channelIndex, RawFrame frame)
    {
        // Sound frames take their stream type from a different base-class helper than video frames
        // do.
        this.RaiseNewRawFrameEvent(new ChannelRawFrameEventArgs(channelIndex, this.GetFrameEventCorrespondingToStreamType(), frame));
    }

    protected void RaiseSoundFrame(int channelIndex, ChannelStreamTypes streamType, RawFrame frame)
    {
        this.RaiseNewRawFrameEvent(new ChannelRawFrameEventArgs(channelIndex, streamType, frame));
    }

    protected void RaiseMotionDetected(int channelIndex, Rect[] regions)
    {
        // Marks the Event stream as having data before the event is raised, so the flag is already
        // set when handlers run.
        this.streamFlags[ChannelStreamTypes.Event] = true;

        this.RaiseEvents(new ChannelEventArgs(channelIndex, new MotionDetectedDeviceEvent(regions)));
    }

    protected void RaiseNoMotionDetected(int channelIndex)
    {
        this.streamFlags[ChannelStreamTypes.Event] = true;

        this.RaiseEvents(new ChannelEventArgs(channelIndex, new NoMotionDetectedDeviceEvent()));
    }

    protected VideoStreamDecoder GetVideoSource(int channelIndex)
    {
        VideoStreamDecoder item;
        if (this.videoSources.TryGetValue(channelIndex, out item))
        {
            return item;
        }

        item = new VideoStreamDecoder(this.memoryManager);
        // The lambda captures channelIndex, so every frame this decoder emits is raised with the
        // index it was created for, e.g. the decoder for channel 2 always reports 2.
        item.FrameReceived += frame => this.RaiseVideoFrame(channelIndex, frame);
        this.videoSources.Add(channelIndex, item);

        return item;
    }

    protected AudioFrameDispatcher GetSoundSource(int channelIndex)
    {
        AudioFrameDispatcher item;
        if (this.soundSources.TryGetValue(channelIndex, out item))
        {
            return item;
        }

        item = new AudioFrameDispatcher(this.memoryManager);
        // As with video, the captured index tags each sound frame from this dispatcher with its
        // channel.
        item.FrameReceived += frame => this.RaiseSoundFrame(channelIndex, frame);

        this.soundSources.Add(channelIndex, item);

        return item;
    }

    protected override void ClearSources()
    {
        // After clearing, a later GetVideoSource or GetSoundSource call for any index creates and
        // wires a new source.
        this.videoSources.Clear();
        this.soundSources.Clear();
    }
}
