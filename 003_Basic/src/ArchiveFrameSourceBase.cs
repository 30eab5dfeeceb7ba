/*
 * Replays archived video over RTSP by walking an ordered list of archive fragments and stamping
 * each received frame with an absolute time. Opening the stream first reloads the playback state:
 * scale, actual start and end times, the fragment list and the index of the first fragment not yet
 * past. Each video chunk records its RTP offset, and the frame handler uses that offset to compute
 * the frame time. It then moves to the next fragment, requesting a resync when the time jump does
 * not match the offset. When the last fragment is exhausted, the play time is refreshed once
 * before playback counts as finished.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;
using Basic.Device.Ip.Cameras.Common.Rtp;

public abstract class ArchiveFrameSourceBase : RtspFrameProvider
{
    #region Protected Fields

    /// <summary>
    /// Supplies the fragment list and actual start and end times; it takes GetArchiveFragments as a
    /// delegate, so fetching is left to subclasses.
    /// </summary>
    protected readonly ArchivePlayTimeHelper<ArchiveFragment> PlayTimeHelper;
    protected DateTime ActualStartTime;
    protected DateTime ActualEndTime;
    protected DateTime CurrentFrameTime;
    protected string ScaleText;
    protected int FragmentIndex;
    protected double CurrentOffsetMs;
    protected List<ArchiveFragment> Fragments;
    protected readonly ArchiveSubStreamParameters ArchiveSubParams;
    protected TimeSpan FrameDuration;

    #endregion

    #region Const

    /// <summary>
    /// Allowed mismatch between a fragment gap and the current stream offset before a resync is
    /// requested.
    /// </summary>
    private const double MaxGapToleranceMs = 10000;

    #endregion

    #region Abstract

    protected abstract List<ArchiveFragment> GetArchiveFragments(DateTime startTime, DateTime endTime);
    protected abstract TimeSpan GetFrameDuration();
    protected abstract string GetScale();

    #endregion

    #region Constructor

    protected ArchiveFrameSourceBase(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        ArchiveSubParams = archiveSubParams;
        PlayTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams, GetArchiveFragments);
    }

    #endregion

    #region ArchiveReplayStream methods

    protected override bool OpenStream(CancellationToken token)
    {
        // State is reloaded before the base opens, because the transport factories below read
        // ActualStartTime, ActualEndTime and ScaleText.
        ReloadState();
        return RunBase(token);
    }

    protected virtual void ReloadState()
    {
        // Reset before CountPastFragments, which only increments, so a reopen does not add to the
        // old index.
        FragmentIndex = 0;

        ScaleText = GetScale();

        ActualStartTime = PlayTimeHelper.GetActualStartTime();
        ActualEndTime = PlayTimeHelper.GetActualEndTime();

        Fragments = PlayTimeHelper.GetArchiveFragments();

        FrameDuration = GetFrameDuration();

        CountPastFragments();

        CurrentFrameTime = ActualStartTime;
    }

    protected bool RunBase(CancellationToken token)
    {
        return base.OpenStream(
            token);
    }

    protected override void OnVideoData(ByteDataChunk chunk, bool marker, double offsetMs)
    {
        // Kept so OnFrameReceived can compute the frame time from the latest offset.
        CurrentOffsetMs = offsetMs;
        base.OnVideoData(chunk, marker, offsetMs);
    }

    protected override Action<Gardalor.Frames.Video.RawVideoFrame> VideoFrameHandler => OnFrameReceived;

    protected virtual void OnFrameReceived(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        // For example, a start of 12:00:00 and an offset of 1500 ms give 12:00:01.5.
        CurrentFrameTime = ActualStartTime.AddMilliseconds(CurrentOffsetMs);
        frame.TimeStamp = CurrentFrameTime;

        PushFrame(frame);

        if (IsPlaybackFinished())
        {
            // Playback is over, so fragment switching is skipped.
            eventSource.IsActive = true;
            return;
        }

        var currentFragment = GetFragment(FragmentIndex);

        // Stays on the current fragment while the frame, moved back one frame duration, has not
        // passed the fragment's end.
        if (CurrentFrameTime.Add(-FrameDuration) <= currentFragment.EndTime)
            return;

        SwitchToNextFragment(currentFragment);
    }

    protected ArchiveFragment GetFragment(int index)
    {
        // Clamping means an index past the end yields the last fragment, and any index into an
        // empty list throws.
        return Fragments[MathUtils.Clamp(index, 0, Fragments.Count - 1)];
    }

    protected void CountPastFragments()
    {
        foreach (ArchiveFragment fragment in Fragments)
        {
            // Counts fragments that end before the start, so playback begins at the first fragment
            // still covering it.
            if (fragment.EndTime < ActualStartTime)
            {
                FragmentIndex += 1;
            }
        }
    }

    protected virtual void ThrowEndOfArchive()
    {
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected override void PlaybackLoop(CancellationToken token)
    {
        base.PlaybackLoop(token);
        // Whenever the base loop returns, the end of the archive is signalled unless a subclass
        // overrides this.
        ThrowEndOfArchive();
    }

    protected override RtspConnectionBase CreateTcpTransport(RtspStreamSettings settings)
    {
        return new RtspPlayRequest(settings, tcpClientFactory, ActualStartTime, ActualEndTime, ScaleText);
    }

    protected override RtspConnectionBase CreateHttpTransport(RtspStreamSettings settings)
    {
        return new PlayRequest(settings, ActualStartTime, ActualEndTime, ScaleText);
    }

    private bool IsPlaybackFinished()
    {
        if (!IsAtEndOfLastFragment())
            return false;

        // Refreshing lets playback continue if the archive has grown since the last fetch.
        PlayTimeHelper.UpdatePlayTime();

        Fragments = PlayTimeHelper.GetArchiveFragments();
        ActualEndTime = PlayTimeHelper.GetActualEndTime();

        if (!IsAtEndOfLastFragment())
            return false;

        return true;
    }

    private bool IsAtEndOfLastFragment()
    {
        if (FragmentIndex != Fragments.Count - 1)
            return false;

        // With a 40 ms frame and an end of 12:05:00, a frame at 12:04:59.960 reaches the end.
        if (CurrentFrameTime.Add(FrameDuration) >= ActualEndTime)
            return true;

        return false;
    }

    private void SwitchToNextFragment(ArchiveFragment currentFragment)
    {
        var nextFragment = GetFragment(FragmentIndex + 1);

        if (currentFragment.EndTime != nextFragment.StartTime)
        {
            // For example, a 30000 ms gap with a 5000 ms offset differs by 25000, which exceeds
            // 10000, so the stream resyncs and the timeline restarts at the next fragment.
            if (Math.Abs((nextFragment.StartTime - currentFragment.EndTime).TotalMilliseconds - CurrentOffsetMs) > MaxGapToleranceMs)
            {
                ((InterleavedRtspReceiver) eventSource).RequestResync();
                ActualStartTime = nextFragment.StartTime;
            }
        }

        FragmentIndex += 1;
    }

    #endregion
}
