/*
 * Plays back an archive over HTTP as decoded frames and stamps each frame with an archive time.
 * The playback-time helper supplies the start, the end and the fragment list, which the shared
 * fragment planner builds from the first substream's extra parameters. Each decoded frame advances
 * the archive clock by the wall-clock time elapsed since the current segment began. The clock
 * jumps across gaps to the next fragment and, near the end of the planned range, re-queries the
 * helper forward from the current time. _GetAnalystConfig sets up this state, and
 * _GetAnalystEvents creates the decoder that ProcessData uses.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor.Config;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;

class ArchivePlaybackStream2 : ArchivePlaybackStreamBase
{
    private readonly ArchiveSubStreamParameters _archiveSubParams;
    private readonly ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;
    private readonly SubStreamParameters[] _substreamParams;
    private List<ArchiveFragment> _fragments;
    private ArchiveFrameDecoder _decoder;
    private int _fragmentIndex;
    private DateTime _segmentStartTime;
    private DateTime _playEndTime;
    private DateTime _currentTime;
    /// <summary>
    /// Slack used in both checks of _OnFrameDecoded: a fragment is left only one second after its
    /// end, and the range is renewed one second before its end.
    /// </summary>
    private readonly TimeSpan _timeTolerance = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Wall-clock instant when the current segment began playing; the time elapsed since then is
    /// added to _segmentStartTime.
    /// </summary>
    private DateTime _segmentStartedAt = DateTime.UtcNow;

    public ArchivePlaybackStream2(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, SubStreamParameters[] substreamParams)
        : base(conParams, archiveSubParams)
    {
        _archiveSubParams = archiveSubParams;
        _substreamParams = substreamParams;
        _playTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams,
            new Func<DateTime, DateTime, List<ArchiveFragment>>(BuildArchiveFragments));
        // The stream format, and so the URL path, follows the first substream, so the array needs
        // at least one element.
        subParams.StreamFormat = _substreamParams[0].StreamFormat;
    }

    private List<ArchiveFragment> BuildArchiveFragments(DateTime from, DateTime to)
    {
        return ArchiveFragmentPlanner.BuildArchiveFragments(from, to, _substreamParams[0].AdditionalParams);
    }

    protected override string GetStreamPath()
    {
        // For example, H264 on channel 2 of a multichannel server with sound on gives
        // /h264/main/channel2/playsound. A format outside the five listed throws
        // NotSupportedException.
        string path;
        switch (subParams.StreamFormat)
        {
            case VideoStreamFormats.H264:
                path = "/h264";
                break;
            case VideoStreamFormats.MJPEG:
                path = "/mjpeg";
                break;
            case VideoStreamFormats.H265:
                path = "/hevc";
                break;
            case VideoStreamFormats.MPEG4:
                path = "/mpeg4";
                break;
            case VideoStreamFormats.MxPEG:
                path = "/mxpeg";
                break;
            default:
                throw new NotSupportedException(string.Format("Unknown video format: {0}", subParams.StreamFormat));
        }

        path += "/main";
        if (conParams.IsMultiChannelServer)
            path += string.Format("/channel{0}", conParams.ChannelNum);
        if (conParams.IsSoundOn)
            path += "/playsound";
        return path;
    }

    protected override bool _GetAnalystConfig(CancellationToken token)
    {
        _fragmentIndex = 0;
        _segmentStartTime = _playTimeHelper.GetActualStartTime();
        _playEndTime = _playTimeHelper.GetActualEndTime();
        _fragments = _playTimeHelper.GetArchiveFragments();
        // Fragments that end before the actual start are counted past, so _fragmentIndex points at
        // the fragment holding or following the start time.
        _SkipPassedFragments();
        _currentTime = _segmentStartTime;
        _segmentStartedAt = DateTime.UtcNow;
        return base._GetAnalystConfig(token);
    }

    private void _SkipPassedFragments()
    {
        // The count covers the whole list; with the planner's time-ordered fragments it equals the
        // index of the first fragment not yet over.
        foreach (ArchiveFragment fragment in _fragments)
        {
            if (fragment.EndTime < _segmentStartTime)
                _fragmentIndex++;
        }
    }

    protected override void _GetAnalystEvents(CancellationToken token)
    {
        // A new decoder is created and subscribed on each call before the base implementation
        // runs, since ProcessData decodes through this field.
        _decoder = new ArchiveFrameDecoder(ByteRefFactory);
        _decoder.FrameDecoded += _OnFrameDecoded;
        base._GetAnalystEvents(token);
    }

    protected override int GetNetworkPort()
    {
        return AnalystSettings.GetExternalNetworkPort(conParams, NetworkPortKinds.Http);
    }

    private void _OnFrameDecoded(RawVideoFrame frame)
    {
        // Archive time is derived rather than read from the frame: a segment start of 10:02:00
        // plus 2.5 s of wall time gives 10:02:02.5.
        double elapsedMs = (DateTime.UtcNow - _segmentStartedAt).TotalMilliseconds;
        _currentTime = _segmentStartTime.AddMilliseconds(elapsedMs);

        ArchiveFragment current = GetFragmentAt(_fragmentIndex);
        ArchiveFragment next = GetFragmentAt(_fragmentIndex + 1);
        // Moves to the next fragment once the clock is more than a second past the current
        // fragment's end. For example, fragment 10:00–10:02 is left at 10:02:01.1, and the clock
        // restarts at the next start, say 10:04:00. At the last fragment GetFragmentAt returns the
        // same fragment twice, so the equal start times stop the move.
        if (current.StartTime != next.StartTime && _currentTime.Add(-_timeTolerance) > current.EndTime)
        {
            _segmentStartTime = next.StartTime;
            _segmentStartedAt = DateTime.UtcNow;
            _fragmentIndex++;
        }

        // Near the planned end, the helper is pointed forward from the current time and the same
        // state as in _GetAnalystConfig is rebuilt, so playback continues into the next range.
        if (_currentTime.Add(_timeTolerance) >= _playEndTime)
        {
            _archiveSubParams.StartTime = _currentTime;
            _archiveSubParams.DvrSearchMode = DvrSearchMode.Forward;
            _segmentStartTime = _playTimeHelper.GetActualStartTime();
            _playEndTime = _playTimeHelper.GetActualEndTime();
            _fragments = _playTimeHelper.GetArchiveFragments();
            _fragmentIndex = 0;
            _SkipPassedFragments();
            _currentTime = _segmentStartTime;
            _segmentStartedAt = DateTime.UtcNow;
        }

        ((RawFrame)frame).TimeStamp = _currentTime;
        base._ProcessFrame(frame);
    }

    protected ArchiveFragment GetFragmentAt(int index)
    {
        // Clamps out-of-range indexes to the first or last fragment, which lets the caller ask for
        // index + 1 at the end of the list.
        int clampedIndex = IntClamper.Clamp(index, 0, _fragments.Count - 1);
        return _fragments[clampedIndex];
    }

    protected override void ProcessData(ByteDataChunk chunk, string contentType, Dictionary<string, string> headers)
    {
        // Each received chunk goes to the decoder, whose FrameDecoded event drives
        // _OnFrameDecoded.
        _decoder.Decode(chunk, true, _streamToken);
    }
}
