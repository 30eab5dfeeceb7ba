/*
 * Plays the virtual camera's archive by stamping each frame received from the stream with a
 * computed archive time. PrepareArchivePlayback loads the play window and the fragment list from
 * ArchivePlayTimeHelper, which gets them from ArchiveFragmentCalculator. StartFrameSource creates
 * the FrameAssembler3 that OnDataChunk feeds. OnFrameAssembled turns the wall-clock time since the
 * last reset into a play time, jumps over gaps between fragments and reloads the window near its
 * end. The index, base time, timer and fragment list are shared state that both of these methods
 * rewrite.
 */
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;
using Basic.Data;
using Basic.Device.Storage.Archive;
using System;
using System.Collections.Generic;

class VirtualCameraArchiveStream : ArchiveSubStreamBase
{
    /// <summary>
    /// This is the same object handed to the play-time helper; OnFrameAssembled rewrites its
    /// StartTime and DvrSearchMode before it asks the helper again.
    /// </summary>
    private readonly ArchiveSubStreamParameters _archiveSubParams;
    private readonly ArchivePlayTimeHelper<ArchiveFragment> _playTimeHelper;
    private readonly SubStreamParameters[] _substreamParams;
    private List<ArchiveFragment> _fragments;
    private FrameAssembler3 _frameAssembler;
    /// <summary>
    /// Индекс текущего фрагмента
    /// </summary>
    private int _currentFragmentIndex;

    /// <summary>
    /// Начало воспроизведения текущего фрагмента
    /// </summary>
    private DateTime _playbackBaseTime;

    /// <summary>
    /// Конец интервала воспроизведения
    /// </summary>
    private DateTime _playbackEndTime;
    private DateTime _currentPlayTime;

    /// <summary>
    /// One second of slack, used both when leaving a fragment and when deciding that the window is
    /// used up.
    /// </summary>
    private readonly TimeSpan _fragmentSwitchTolerance = TimeSpan.FromSeconds(1);

    /// <summary>
    /// This timer is reset when playback is prepared, on each fragment switch and on each reload.
    /// </summary>
    private DateTime _fragmentPlayStartedUtc = DateTime.UtcNow;
    public VirtualCameraArchiveStream(ConnectionParameters conParams, ArchiveSubStreamParameters archiveSubParams, SubStreamParameters[] substreamParams)
        : base(conParams, archiveSubParams)
    {
        _archiveSubParams = archiveSubParams;
        _substreamParams = substreamParams;

        _playTimeHelper = new ArchivePlayTimeHelper<ArchiveFragment>(archiveSubParams, GetArchiveFragments);

        // Copies the first substream's format into the base parameters so that BuildUrlPath picks
        // its path segment from it; substreamParams needs at least one element.
        subParams.StreamFormat = _substreamParams[0].StreamFormat;
    }

    private List<ArchiveFragment> GetArchiveFragments(DateTime beginTimeUtc, DateTime endTimeUtc)
    {
        return ArchiveFragmentCalculator.BuildArchiveFragments(beginTimeUtc, endTimeUtc, _substreamParams[0].AdditionalParams);
    }

    /// <summary>
    /// For H264 on channel 3 with sound on, this yields /h264/main/channel3/playsound. The segment
    /// is always /main, and any other format throws NotSupportedException.
    /// </summary>
    protected override string BuildUrlPath()
    {
        string sub;
        switch (subParams.StreamFormat)
        {
            case Gardalor.Config.VideoStreamFormats.H264:
                sub = "/h264";
                break;
            case Gardalor.Config.VideoStreamFormats.MJPEG:
                sub = "/mjpeg";
                break;
            case Gardalor.Config.VideoStreamFormats.HEVC:
                sub = "/hevc";
                break;
            case Gardalor.Config.VideoStreamFormats.MPEG4:
                sub = "/mpeg4";
                break;
            case Gardalor.Config.VideoStreamFormats.MxPEG:
                sub = "/mxpeg";
                break;
            default:
                throw new NotSupportedException(string.Format("Unknown video format: {0}", subParams.StreamFormat));
        }

        sub += "/main";

        if (conParams.IsMultiChannelServer)
        {
            sub += string.Format("/channel{0}", conParams.ChannelNum);
        }

        if (conParams.IsSoundOn)
        {
            sub += "/playsound";
        }

        return sub;
    }

    protected override bool PrepareArchivePlayback()
    {
        _currentFragmentIndex = 0;
        _playbackBaseTime = _playTimeHelper.GetActualStartTime();
        _playbackEndTime = _playTimeHelper.GetActualEndTime();

        _fragments = _playTimeHelper.GetArchiveFragments();
        // Moves the index past fragments that ended before the start time, so playback begins in
        // the fragment that contains it or in the next one.
        SkipPassedFragments();

        _currentPlayTime = _playbackBaseTime;
        _fragmentPlayStartedUtc = DateTime.UtcNow;

        return base.PrepareArchivePlayback();
    }

    /// <summary>
    /// Adds one to the index for each fragment that ends before the base time. The result points at
    /// the first unfinished fragment only when the list is in time order, which is how
    /// BuildArchiveFragments returns it.
    /// </summary>
    private void SkipPassedFragments()
    {
        foreach (ArchiveFragment fragment in _fragments)
        {
            if (fragment.EndTime < _playbackBaseTime)
            {
                _currentFragmentIndex++;
            }
        }
    }

    protected override void StartFrameSource()
    {
        _frameAssembler = new FrameAssembler3(ReferencedBytes);
        _frameAssembler.FrameReceived += OnFrameAssembled;

        base.StartFrameSource();
    }

    protected override int GetNetworkPort()
    {
        // Resolves the port through the plugin's DataPortDescriptor.
        int port = CameraNetworkInfo.GetExternalNetworkPort(conParams, VirtualCameraPlugin.DataPortDescriptor);
        return port;
    }

    private void OnFrameAssembled(RawVideoFrame frame)
    {
        // Play time is the base time plus the wall time since the timer was reset; for example, a
        // base of 10:06:00 with 90 s elapsed gives 10:07:30.
        double elapsedMs = (DateTime.UtcNow - _fragmentPlayStartedUtc).TotalMilliseconds;
        _currentPlayTime = _playbackBaseTime.AddMilliseconds(elapsedMs);

        ArchiveFragment cuurntFragment = GetFragmentAt(_currentFragmentIndex);
        ArchiveFragment nextFragment = GetFragmentAt(_currentFragmentIndex + 1);

        // Advances when the play time is more than one second past the current fragment's end and
        // the next entry starts at a different time. The base then jumps to the next start, so a
        // gap is skipped: with 10:06–10:08 followed by 10:10–10:12, reaching 10:08:01.5 rebases to
        // 10:10:00.
        if (cuurntFragment != null && cuurntFragment.StartTime != nextFragment.StartTime && _currentPlayTime.Add(-_fragmentSwitchTolerance) > cuurntFragment.EndTime)  // перешли в следующий фрагмент
        {
            _playbackBaseTime = nextFragment.StartTime;
            _fragmentPlayStartedUtc = DateTime.UtcNow;
            _currentFragmentIndex++;
        }
        // Within one second of the window's end, playback restarts from the current play time in
        // exact search mode. These fields are set before the helper is queried again because the
        // helper holds this same parameters object.
        if (_currentPlayTime.Add(_fragmentSwitchTolerance) >= _playbackEndTime)
        {
            _archiveSubParams.StartTime = _currentPlayTime;
            _archiveSubParams.DvrSearchMode = DvrSearchMode.Exact;
            _playbackBaseTime = _playTimeHelper.GetActualStartTime();
            _playbackEndTime = _playTimeHelper.GetActualEndTime();
            _fragments = _playTimeHelper.GetArchiveFragments();
            _currentFragmentIndex = 0;
            SkipPassedFragments();
            _currentPlayTime = _playbackBaseTime;
            _fragmentPlayStartedUtc = DateTime.UtcNow;
        }

        ((RawFrame)frame).TimeStamp = _currentPlayTime;
        // The frame, now stamped, goes on to the base class's _85uLHNyqMPn5N9FXccbjGDPx7kH.
        base._85uLHNyqMPn5N9FXccbjGDPx7kH(frame);
    }

    /// <summary>
    /// Returns null for an empty list. Otherwise the index passes through
    /// IntMath._q1uFzna91TrbgybDkoUe0QWrP1n with bounds 0 and Count - 1 before the list is indexed.
    /// </summary>
    protected ArchiveFragment GetFragmentAt(int index)
    {
        if (_fragments.Count == 0)
        {
            return null;
        }
        int collectionIndex = IntMath._q1uFzna91TrbgybDkoUe0QWrP1n(index, 0, _fragments.Count - 1);
        return _fragments[collectionIndex];
    }

    protected override void OnDataChunk(ByteDataChunk chunk, string address, Dictionary<string, string> keepError_headerBaseList)
    {
        // Chunks go into the assembler created in StartFrameSource, which must have run first;
        // finished frames come back through OnFrameAssembled.
        _frameAssembler.Submit(chunk, true, _EsKZlnCsRm6F4tq3W5NoEeh293H);
    }
}
