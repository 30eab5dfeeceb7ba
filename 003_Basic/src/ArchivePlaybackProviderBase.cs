/*
 * Plays an archive time range over RTSP and gives each decoded video frame a wall-clock time.
 * ResetPlayback loads the start, end, scale, fragment list and tolerance before each connection,
 * and the range and clock request factories read those fields when they build the PLAY request.
 * OnDataReceived keeps the stream timestamp, and OnVideoFrame adds it to CurrentStart, moves
 * through the fragments and requests a stop near CurrentEnd. After receiving ends, ReceiveFrames
 * throws EndOfArchiveException.
 */
using System;
using System.Collections.Generic;
using Gardalor;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;
using Math = System.Math;

public abstract class ArchivePlaybackProviderBase : RtspStreamProviderBase
{
    protected readonly ArchivePlayTimeHelper<ArchiveFragment> PlayTimeHelper;
    protected DateTime CurrentStart, CurrentEnd, CurrentFrameTime;
    protected string ScaleText;
    protected int FragmentIndex;
    protected double TimeOffsetMilliseconds;
    protected List<ArchiveFragment> Fragments;
    protected readonly ArchiveSubStreamParameters ArchiveSubParams;

    /// <summary>
    /// Largest allowed difference, in milliseconds, between a gap in the fragment list and the
    /// stream offset before the timeline is rebased onto the next fragment.
    /// </summary>
    private const double MaxGapMilliseconds = 10000;

    // Интервал с последнего пришедшего кадра до текущего. 
    // Используется для того, чтобы таймстемпы нормально переключали фрагменты.
    protected TimeSpan Tolerance;

    protected abstract List<ArchiveFragment> GetFragments(DateTime start, DateTime stop);
    protected abstract TimeSpan GetFrameTolerance();
    protected abstract string GetScaleText();

    protected ArchivePlaybackProviderBase(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams)
        : base(conParams, archiveSubParams)
    {
        ArchiveSubParams = archiveSubParams;
        PlayTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams,
            GetFragments);
    }

    protected override bool TryOpenConnection()
    {
        // The reset comes first so that the request built while opening uses the fresh start, end
        // and scale.
        ResetPlayback();

        return BaseReadNextFragment();
    }

    protected virtual void ResetPlayback()
    {
        FragmentIndex = 0;
        ScaleText = GetScaleText();

        CurrentStart = PlayTimeHelper.GetActualStartTime();
        CurrentEnd = PlayTimeHelper.GetActualEndTime();

        Fragments = PlayTimeHelper.GetArchiveFragments();

        Tolerance = GetFrameTolerance();

        // This must run after FragmentIndex is zeroed and CurrentStart is set, because it adds to
        // the index and compares each fragment against that start.
        SkipFragmentsBeforeStart();

        CurrentFrameTime = CurrentStart;
    }

    protected bool BaseReadNextFragment()
    {
        return base.TryOpenConnection();
    }

    protected override void OnDataReceived(ByteDataChunk dataChunk, bool newBlock, double timeStamp)
    {
        // The next video frame treats this value as milliseconds after CurrentStart.
        TimeOffsetMilliseconds = timeStamp;

        base.OnDataReceived(dataChunk, newBlock, timeStamp);
    }

    protected override Action<RawVideoFrame> VideoFrameCallback
    {
        get
        {
            return OnVideoFrame;
        }
    }

    protected virtual void OnVideoFrame(RawVideoFrame frame)
    {
        CurrentFrameTime = CurrentStart.AddMilliseconds(TimeOffsetMilliseconds);

        var currFragment = GetFragment(FragmentIndex);
        var nextFragment = GetFragment(FragmentIndex + 1);
        // Clamping makes both lookups return the same fragment at the last index, so no switch
        // happens there.
        if (currFragment.StartTime != nextFragment.StartTime)
        {
            if (CurrentFrameTime.Add(-Tolerance) > currFragment.EndTime)
            {
                // Example: the current fragment ends at 10:00:00 and the next starts at 10:05:00,
                // a gap of 300000 ms. With an offset of 5000 ms the difference is 295000, which is
                // over the 10000 limit, so the buffer is reset and CurrentStart jumps to 10:05:00.
                // With an offset near 300000, the stream already covers the gap and CurrentStart
                // stays.
                if (currFragment.EndTime != nextFragment.StartTime)
                {
                    // @FIX: Перескачиваем по таймстемпу, если нет видео для архива и начинаются странные траблы, из-за которых 
                    // фрагменты могут пропускаться.
                    if (Math.Abs((nextFragment.StartTime - currFragment.EndTime).TotalMilliseconds - 
                        TimeOffsetMilliseconds) > MaxGapMilliseconds)
                    {
                        ((IBufferedReceiver)PayloadMonitor).ResetBuffer();
                        CurrentStart = nextFragment.StartTime;
                    }
                }
                FragmentIndex++;
            }
        }

        if (CurrentFrameTime.Add(Tolerance) >= CurrentEnd)
        {
            PayloadMonitor.StopRequested = true;
        }

        frame.TimeStamp = CurrentFrameTime;
        PublishFrame(frame);
    }

    protected ArchiveFragment GetFragment(int fragmentIndex)
    {
        // Clamping lets callers ask for FragmentIndex + 1 at the last fragment.
        return Fragments[MathHelper.Clamp(fragmentIndex, 0, Fragments.Count - 1)];
    }

    protected void SkipFragmentsBeforeStart()
    {
        // Every fragment that ends before CurrentStart adds one, wherever it sits in the list.
        foreach (var fragment in Fragments)
        {
            if (fragment.EndTime < CurrentStart)
            {
                FragmentIndex++;
            }
        }
    }

    protected virtual void ThrowEndOfArchive()
    {
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected override void ReceiveFrames()
    {
        // The base loop returns when receiving ends, and reaching that point is reported as the
        // end of the archive.
        base.ReceiveFrames();
        ThrowEndOfArchive();
    }

    protected override RtspClientBase CreateRangeRequest(RtspStreamOptions reqUri)
    {
        return new RangePlayRequest(reqUri, TcpFactory, CurrentStart, CurrentEnd, ScaleText);
    }

    protected override RtspClientBase CreateClockRequest(RtspStreamOptions reqUri)
    {
        return new ClockRangePlayRequest(reqUri, CurrentStart, CurrentEnd, ScaleText);
    }
}
