/*
 * The base class wires frames through a fixed path: VideoDispatcher builds video frames from
 * chunks and passes them to the subclass's HandleVideoFrame, which can enqueue them in
 * PlaybackScheduler, and the scheduler's output raises VideoFrameReceived. Sound frames from
 * SoundDispatcher go straight to SoundFrameReceived. SyntheticTimestampPlayback streams one
 * recording from play.cgi, gives each video frame a made-up timestamp, and pushes every chunk it
 * reads into the video dispatcher.
 */
using System;
using System.Net;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;

public abstract class ArchivePlaybackStreamBase
{
    protected readonly ConnectionParameters ConParams;
    /// <summary>
    /// A public delegate field; while it is null, frames are dropped silently.
    /// </summary>
    public Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameReceived;
    protected readonly PlaybackRateScheduler PlaybackScheduler;
    protected readonly VideoFrameDispatcher VideoDispatcher;
    public Action<Gardalor.Frames.Sound.RawSoundFrame> SoundFrameReceived;
    protected readonly SoundFrameDispatcher SoundDispatcher;
    protected readonly bool IsFastForward;

    protected abstract void HandleVideoFrame(Gardalor.Frames.Video.RawVideoFrame b);
    public abstract void StartPlayback(PlaybackRequest fragment);
    public abstract void StopPlayback();

    protected ArchivePlaybackStreamBase(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
    {
        ConParams = conParams;

        PlaybackScheduler = new PlaybackRateScheduler(subParams.Speed, OnScheduledFrame);
        // Speeds above 2.0 count as fast forward; exactly 2.0 does not.
        IsFastForward = subParams.Speed > 2.0;

        VideoDispatcher = new VideoFrameDispatcher(bytesMemoryManager);
        VideoDispatcher.FrameReady += HandleVideoFrame;

        SoundDispatcher = new SoundFrameDispatcher(bytesMemoryManager);
		SoundDispatcher.FrameReady += OnSoundFrame;
    }

    private void OnScheduledFrame(Gardalor.Frames.RawFrame b)
    {
        // The scheduler hands back the base frame type, so anything other than a video frame
        // enqueued there would throw InvalidCastException.
        VideoFrameReceived?.Invoke((Gardalor.Frames.Video.RawVideoFrame)b);
    }

    private void OnSoundFrame(Gardalor.Frames.Sound.RawSoundFrame b)
    {
        SoundFrameReceived?.Invoke(b);
    }
}

[Obsolete("Пока не используется, т.к. камеры не шлют временные метки кадров")]
internal class SyntheticTimestampPlayback : ArchivePlaybackStreamBase
{
    /// <summary>
    /// Equal to 1000/30, so frames are spaced as for 30 frames per second.
    /// </summary>
    const double FrameIntervalMs = 33.333333333333336;
    private DateTime _currentTimestamp;
    private DateTime? _endTime;

    public SyntheticTimestampPlayback(ConnectionParameters conParams, ArchiveSubStreamParameters subParams, IBytesMemoryManager bytesMemoryManager)
        : base(conParams, subParams, bytesMemoryManager)
    {
    }

    protected override void HandleVideoFrame(Gardalor.Frames.Video.RawVideoFrame b)
    {
        // Stamps first and then advances, e.g. a start of 10:00:00.000 gives the second frame
        // 10:00:00.033.
        b.TimeStamp = _currentTimestamp;
        _currentTimestamp = _currentTimestamp.AddMilliseconds(FrameIntervalMs);
        PlaybackScheduler.Enqueue(b);
    }

    public override void StartPlayback(PlaybackRequest fragment)
    {
        var host = AddressResolver.GetHost(ConParams.Address);
        // Port 80 is used when the address carries no port.
        var port = AddressResolver.GetPort(ConParams.Address, 80);
        var httpUri = $"/axis-cgi/record/play.cgi?recordingid={fragment.RecordingId}&mediatype=video&rate=max&starttime={fragment.StartTime:o}&stoptime={fragment.EndTime:o}";
        var defaultNetworkCredential = new NetworkCredential(ConParams.Login, ConParams.Password);

        var ctrlMsgFrameGetter = new ArchivePlaybackConnection(host, port, httpUri, defaultNetworkCredential, null, ConParams.IsIpv6Enabled);
        try
        {
            ctrlMsgFrameGetter.Connect();

            // The timestamp is reset only after Connect succeeds, so a failed connection leaves
            // the previous state untouched.
            _currentTimestamp = fragment.StartTime;
            _endTime = fragment.EndTime;

            var headerHandlerFactory = new ArchiveFrameReader();
            var msgReceiverParams = new PlaybackInitParameters(ctrlMsgFrameGetter.GetStream(),
                ctrlMsgFrameGetter.GetBoundary(),
                new ChunkReaderState());
            headerHandlerFactory.InitializeParameters(msgReceiverParams);

            var hdr = new FrameChunkBuffer();

            // No exit is coded, so the call blocks and ends only when reading or dispatching
            // throws, after which the finally block disposes the connection.
            while (true)
            {
                ByteDataChunk curChunk;

                curChunk = headerHandlerFactory.ReadChunk();

                VideoDispatcher.ProcessChunk(curChunk, true, hdr);
            }
        }
        finally
        {
            (ctrlMsgFrameGetter as IDisposable)?.Dispose();
        }
    }

    public override void StopPlayback()
    {
    }
}
