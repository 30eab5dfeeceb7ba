/*
 * Follows one archive download request through the incoming video frames and moves a
 * `DownloadedState` forward from waiting, to processed, to completed. It can also flag a loop
 * error. The constructor sets the first state and may mark the request `Completed` right away.
 * `ProcessVideoFrame` then changes the state using key-frame timestamps, `_endExclusive` and the
 * request's `EndTime`. A sliding loop-protection floor is kept 300 seconds behind the latest
 * timestamp seen. `GetTimestamp` gives the time a download should start from.
 */
using System;
using Gardalor.Archiving.ExternalSync;
using Gardalor.RealTimeFrameProviding;

internal class ArchiveDownloadTracker : IVideoFrameSink
{
    public const int DefaultLeadSeconds = 15;
    public const int EndMarginSeconds = 1;
    public const int LoopProtectionSeconds = 300;

    protected DownloadedState _downloadSate;
    private readonly IArchiveTimeRange _downloadRequest;
    /// <summary>
    /// Optional boundary: key frames must be strictly later than this before processing starts;
    /// null means any key frame qualifies.
    /// </summary>
    private readonly DateTime? _endExclusive;
    /// <summary>
    /// Frames stamped earlier than this floor count as the stream jumping backwards.
    /// </summary>
    private DateTime _loopMinimumTime;

    public DownloadedState State
    {
        get { return _downloadSate; }
    }

    public IArchiveTimeRange Request
    {
        get { return _downloadRequest; }
    }

    public ArchiveDownloadTracker(IArchiveTimeRange request, DateTime? endExclusive)
    {
        _downloadRequest = request;
        _endExclusive = endExclusive;
        _downloadSate = DownloadedState.WaitFirstSuitableIFrame;
        UpdateLoopMinimumTime(_downloadRequest.StartTime);

        DateTime t1 = _downloadRequest.EndTime;
        DateTime? t2 = _endExclusive;
        // A request that ends before the boundary has nothing left to fetch. For example, EndTime
        // 10:00 with boundary 10:05 is `Completed` at once.
        if (t2.HasValue ? t1 < t2.GetValueOrDefault() : false)
        {
            _downloadSate = DownloadedState.Completed;
        }
    }

    /// <summary>
    /// With a boundary at or after StartTime, this returns one second before the boundary:
    /// StartTime 10:00:00 and boundary 10:02:00 give 10:01:59. Otherwise it returns StartTime minus
    /// 15 seconds.
    /// </summary>
    public DateTime GetTimestamp()
    {
        DateTime t1;
        DateTime? t2 = _endExclusive;
        if (t2.HasValue)
        {
            t2 = _endExclusive;
            DateTime t = _downloadRequest.StartTime;
            if (t2.HasValue ? t2.GetValueOrDefault() < t : false)
            {
                t1 = _downloadRequest.StartTime - TimeSpan.FromSeconds(DefaultLeadSeconds);
            }
            else
            {
                t2 = _endExclusive;
                t1 = t2.Value - TimeSpan.FromSeconds(EndMarginSeconds);
            }
        }
        else
        {
            t1 = _downloadRequest.StartTime - TimeSpan.FromSeconds(DefaultLeadSeconds);
        }
        return t1;
    }

    public void ProcessVideoFrame(RawFrameWrapper fr)
    {
        if (fr.TimeStamp < _loopMinimumTime)
            _downloadSate = DownloadedState.LoopErrorDetected;
        // True only for key frames: video frames that are not dependent.
        bool isVfr = fr.IsVideoFrame() && !fr.IsDependentFrame();

        if (_downloadSate == DownloadedState.WaitFirstSuitableIFrame)
        {
            if (isVfr && IsAfterEndExclusive(fr.TimeStamp))
                _downloadSate = DownloadedState.Processed;
        }

        // Any key frame past the request's EndTime ends the download, whatever the earlier state
        // was.
        if (isVfr && fr.TimeStamp > _downloadRequest.EndTime)
        {
            _downloadSate = DownloadedState.Completed;
        }

        // Runs after the checks above, so each frame is compared against the floor taken from the
        // previous frame. For example, after a frame at 10:05:00, a frame at 09:59:59 sets
        // `LoopErrorDetected`.
        UpdateLoopMinimumTime(fr.TimeStamp);
    }

    private bool IsAfterEndExclusive(DateTime time)
    {
        DateTime? t1 = _endExclusive;
        if (!t1.HasValue)
        {
            return true;
        }
        DateTime t = time;
        t1 = _endExclusive;
        if (!t1.HasValue)
        {
            return false;
        }
        return t > t1.GetValueOrDefault();
    }

    private void UpdateLoopMinimumTime(DateTime time)
    {
        try
        {
            // `AddSeconds` throws for results before `DateTime.MinValue`. In that case the floor
            // falls back to the request start.
            _loopMinimumTime = time.AddSeconds(-LoopProtectionSeconds);
        }
        catch (ArgumentOutOfRangeException ex)
        {
            _loopMinimumTime = _downloadRequest.StartTime;
            LoggerFactory.LogException(ex, "не верное значение времени для вычисления параметра защиты от зацикливания");
        }
    }
}
