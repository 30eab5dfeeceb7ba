/*
 * Carries the parameters of one archive playback request and provides the base type for archive
 * streams that turn received data into frames for subscribers. The constructor wires two paths.
 * Decoded video goes to the subclass's ProcessVideoFrame, while the pacer built from the requested
 * speed sends frames to VideoFrameReceived. Audio from the dispatcher is forwarded straight to
 * SoundFrameReceived with no pacing. Subscribers attach to the two public delegates after
 * construction, and frames raised while a delegate is null are dropped.
 */
using System;
using System.Threading;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.RealTimeFrameProviding;

public class ArchiveRequest2
{
    public readonly string CameraUrl;

    public bool IsAudioIncluded;

    public DateTime StartTime;

    public Nullable<DateTime> EndTime;

    public ArchiveRequest2(string cameraUrl, bool isAudioIncluded, DateTime startTime, Nullable<DateTime> endTime)
    {
        this.CameraUrl = cameraUrl;
        this.IsAudioIncluded = isAudioIncluded;
        this.StartTime = startTime;
        this.EndTime = endTime;
    }
}

internal abstract class ArchiveStreamBase3
{
    protected readonly ConnectionParameters ConParams;

    protected readonly FramePacer speedController;

    protected readonly VideoStreamDecoder videoFrameSource;

    protected readonly AudioFrameDispatcher soundFrameSource;

    protected readonly bool isFastForward;

    public Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameReceived;

    public Action<RawSoundFrame> SoundFrameReceived;

    protected ArchiveStreamBase3(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
    {
        ConParams = conParams;
        // The pacer is built with the requested playback speed and hands each frame it releases to
        // OnFrameDelivered.
        speedController = new FramePacer(subParams.Speed, new Action<Gardalor.Frames.Video.RawVideoFrame>(OnFrameDelivered));
        // Only speeds above 2 count as fast forward: a speed of 2 does not, a speed of 4 does.
        isFastForward = subParams.Speed > 2;
        videoFrameSource = new VideoStreamDecoder(bytesMemoryManager);
        // Decoded frames reach the pacer only if the subclass's ProcessVideoFrame passes them on.
        videoFrameSource.FrameReceived += ProcessVideoFrame;

        soundFrameSource = new AudioFrameDispatcher(bytesMemoryManager);
        soundFrameSource.FrameReceived += RtrvAudioFrame_OnReceived;
    }

    public abstract void StartPlayback(ArchiveRequest2 p, CancellationToken c);

    public abstract void StopPlayback();

    protected abstract void ProcessVideoFrame(Gardalor.Frames.Video.RawVideoFrame data);

    private void OnFrameDelivered(Gardalor.Frames.RawFrame frame)
    {
        // Copying the delegate into a local before the null check keeps a handler cleared by
        // another thread between the check and the call from causing a null dereference.
        var anonymousFunc = VideoFrameReceived;

        if (anonymousFunc != null)
        {
            // The pacer hands back base RawFrame values, and this cast assumes every one is a
            // video frame; any other frame type would throw InvalidCastException.
            anonymousFunc.Invoke((Gardalor.Frames.Video.RawVideoFrame)frame);
        }
    }

    private void RtrvAudioFrame_OnReceived(RawSoundFrame data)
    {
        var anonymousFunc = SoundFrameReceived;

        if (anonymousFunc != null)
        {
            // Audio bypasses the pacer, so it is delivered at the rate the dispatcher raises it,
            // whatever the playback speed.
            anonymousFunc.Invoke(data);
        }
    }
}
