/*
 * Shared base for archive playback over RTSP. It keeps the requested time window, the fragment
 * list from an ArchivePlayTimeHelper and the index of the fragment being played. ResetPlayback
 * loads these and skips fragments that are already over, and the connection builders turn the
 * window and scale into a PLAY request over TCP or HTTP. For each video frame, the offset of its
 * data chunk becomes a timestamp. The index moves on once a frame passes the current fragment's
 * end, and the session is flagged when the window's end is near.
 */
using System;
using System.Collections.Generic;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using Basic.Exceptions;

public abstract class ArchivePlayerBase : RtspFrameProviderBase
{
    protected readonly ArchivePlayTimeHelper<ArchiveFragment> _octApi;
    protected DateTime currentStartTime;
    protected DateTime currentEndTime;
    protected DateTime _curStartFragmentTime;
    protected string playbackScale;
    protected int fragmentIndex;
    protected double frameOffsetMs;
    protected List<ArchiveFragment> fragments;
    protected readonly ArchiveSubStreamParameters ArchiveSubParams;
    protected TimeSpan frameDuration;

    protected abstract List<ArchiveFragment> LoadFragments(DateTime p0, DateTime p1);

    protected abstract TimeSpan GetFrameDuration();

    protected abstract string GetPlaybackScale();

    protected ArchivePlayerBase(ConnectionParameters conParams,
        ArchiveSubStreamParameters archiveSubParams) : base(conParams, archiveSubParams)
    {
        ArchiveSubParams = archiveSubParams;
        // The helper calls back into LoadFragments, so derived classes supply the fragment list.
        _octApi = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams, LoadFragments);
    }

    protected override bool TryOpenConnection()
    {
        ResetPlayback();
        return ReadNextChunkBase();
    }

    protected virtual void ResetPlayback()
    {
        // Order matters here: SkipEndedFragments needs the fragment list and currentStartTime, and
        // it adds onto the zero set first.
        fragmentIndex = 0;
        playbackScale = GetPlaybackScale();
        currentStartTime = _octApi.GetActualStartTime();
        currentEndTime = _octApi.GetActualEndTime();
        fragments = _octApi.GetArchiveFragments();
        frameDuration = GetFrameDuration();
        SkipEndedFragments();
        _curStartFragmentTime = currentStartTime;
    }

    protected bool ReadNextChunkBase()
    {
        return base.TryOpenConnection();
    }

    protected override void OnVideoDataReceived(ByteDataChunk m, bool isRtcpMessage, double curTicksDif)
    {
        // Stored before the base call so that HandleVideoFrame stamps frames with this chunk's
        // offset.
        frameOffsetMs = curTicksDif;
        base.OnVideoDataReceived(m, isRtcpMessage, curTicksDif);
    }

    protected override Action<RawVideoFrame> init_onNewFrame
    {
        get { return HandleVideoFrame; }
    }

    protected virtual void HandleVideoFrame(RawVideoFrame f)
    {
        _curStartFragmentTime = currentStartTime.AddMilliseconds(frameOffsetMs);
        var nextFragment = GetFragment(fragmentIndex);
        var curFragment = GetFragment(fragmentIndex + 1);
        // When clamping gives the last fragment for both indexes, the start times match, so the
        // index never moves past the list.
        if (nextFragment.StartTime != curFragment.StartTime)
        {
            // Moves on once the frame, less one frame duration, lies past the end of the fragment
            // at fragmentIndex.
            if (_curStartFragmentTime.Add(-frameDuration) > nextFragment.EndTime)
            {
                if (curFragment.StartTime != nextFragment.EndTime)
                {
                    // A gap between fragments that differs from the offset by over 10000 ms counts
                    // as a jump. For example, a gap of 300000 ms with an offset of 60000 ms
                    // differs by 240000 ms, so the session is told of a discontinuity and
                    // timestamps restart from the next fragment's start.
                    if (Math.Abs((curFragment.StartTime - nextFragment.EndTime).TotalMilliseconds -
                                 frameOffsetMs) > 10000)
                    {
                        RtpSession.Discontinuity();
                        currentStartTime = curFragment.StartTime;
                    }
                }
                fragmentIndex++;
            }

        }
        // Flags the session when the next frame would reach the end of the requested window.
        if (_curStartFragmentTime.Add(frameDuration) >= currentEndTime)
        {
            RtpSession.IsLastArchivFragments = true;
        }
        f.TimeStamp = _curStartFragmentTime;
        onNewFrame(f);
    }

    protected ArchiveFragment GetFragment(int i)
    {
        // Clamps the index to the list, so with three fragments an index of 5 gives the last one
        // and -1 gives the first.
        return fragments[RangeHelper.Clamp(i, 0, fragments.Count - 1)];
    }

    protected void SkipEndedFragments()
    {
        // Counts every fragment that ends before the start time, wherever it sits in the list;
        // with ends at 9:00, 9:30 and 10:30 and a start of 10:00, the index becomes 2.
        foreach (var a in fragments)
        {
            if (a.EndTime < currentStartTime)
            {
                ++fragmentIndex;
            }
        }
    }

    protected virtual void RaiseEndOfArchive()
    {
        // Throwing here ends playback, and derived classes may override this to end it another
        // way.
        throw new EndOfArchiveException("Нет фрагментов для воспроизведения");
    }

    protected override void SetupSessionHandlers()
    {
        base.SetupSessionHandlers();
        // Runs after the base setup returns, so the end of the archive follows the end of the
        // session.
        RaiseEndOfArchive();
    }

    protected override RtspClientBase CreateTcpConnection(RtspStreamSettings settings)
    {
        // TCP uses the range request with no user agent and no range provider, so its range is
        // built from the two times.
        return new RtspArchiveRangePlayRequest(settings, ConnectionFactory, currentStartTime, currentEndTime, playbackScale, null, null);
    }

    protected override RtspClientBase CreateHttpConnection(RtspStreamSettings settings)
    {
        return new RtspArchivePlayRequest(settings, currentStartTime, currentEndTime, playbackScale, null);
    }
}
