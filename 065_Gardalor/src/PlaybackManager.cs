/*
 * Chooses which remote archive source streams a camera's playback and switches sources as playback
 * moves. AddFragments takes a playback request and candidate archives, loads their fragment
 * batches into a cache, and raises RemoteArchiveInfoChanged with the chosen archive or
 * NoDataInArchive when none covers the start date. Frame-time, end-of-data and no-data callbacks
 * then update the last known position and may move playback to another source or restart the
 * current one. RemoteArchiveInfo and PlaybackParams are value holders set only in their
 * constructors and passed through those events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.NewArchive;

internal class PlaybackScheduler : IArchiveReceiverCallbacks
{
    public PlaybackScheduler(IFragmentsGrouper fragmentsGrouper)
    {
        _archiveDataCache = new RemoteArchiveFragmentCache(fragmentsGrouper);
        // Threshold in seconds for treating a reported time change as a jump; the multi-source
        // path below replaces it.
        CurrentPositionResetInterval = 120;
    }

    public void AddFragments(PlaybackParams playbackParams, List<RemoteArchiveInfo> remoteArchiveInfos)
    {
        if (playbackParams == null)
        {
            throw new ArgumentNullException("playbackParams");
        }
        if (remoteArchiveInfos == null)
        {
            throw new ArgumentNullException("remoteArchiveInfos");
        }
        if (remoteArchiveInfos.Count == 0)
        {
            throw new ArgumentOutOfRangeException("remoteArchiveInfos");
        }

        // Cleared before branching, so a single-source call leaves the cache with no batches.
        _archiveDataCache.ClearFragmentBatches();
        if (remoteArchiveInfos.Count == 1)
        {
            // With a null position, the next reported frame time only seeds the position and
            // starts no jump check.
            _lastSetPosition = null;
            _streamArchiveInfo = remoteArchiveInfos.First();
            _fragment = playbackParams;
            RemoteArchiveChanged(_streamArchiveInfo, playbackParams);
            return;
        }

        // The threshold becomes the shortest fragment length; for example, sources of 15 and 60
        // seconds give 15.
        CurrentPositionResetInterval = remoteArchiveInfos.Min(remoteArchiveInfo => remoteArchiveInfo.FragmentSeconds);
        _archiveDataCache.UpdateSources(playbackParams, remoteArchiveInfos);

        var fragments = ArchiveFragmentUtils.GetInteresctedFragments(_archiveDataCache.GetFragmentBatches(), playbackParams.StartDate);
        if (!fragments.Any())
        {
            ClearPlayback();
            return;
        }

        // The archive of the first intersected fragment becomes the streamed source.
        var lastFragment = fragments.First().Key;
        _lastSetPosition = null;
        _streamArchiveInfo = lastFragment;
        _fragment = playbackParams;
        RemoteArchiveChanged(lastFragment, playbackParams);
    }

    /// <summary>
    /// Tracks the playback clock and looks for another source when the reported time jumps by more
    /// than the threshold since the previous report.
    /// </summary>
    public void SetLastFrameTime(DateTime currentMomentSmooth)
    {
        if (_fragment == null)
        {
            return;
        }

        if (!_lastSetPosition.HasValue)
        {
            _lastSetPosition = currentMomentSmooth;
            return;
        }

        _archiveDataCache.OnTimeReported(currentMomentSmooth);
        var prevTime = _lastSetPosition.Value;
        _lastSetPosition = currentMomentSmooth;

        // Duration makes forward and backward jumps count alike; with a threshold of 15, a move
        // from 10:00:00 to 10:00:20 is 20 seconds and triggers a source search.
        if ((prevTime - currentMomentSmooth).Duration() > TimeSpan.FromSeconds(CurrentPositionResetInterval))
        {
            SetCameraPosition(_fragment.CameraId, _fragment.IsRealTimeChanel, prevTime, currentMomentSmooth);
        }
    }

    public void OnEndOfData()
    {
        if (_fragment == null)
        {
            return;
        }

        // Falls back to the requested start when no frame time has been reported yet.
        var currentMoment = _lastSetPosition.HasValue ? _lastSetPosition.Value : _fragment.StartDate;
        // The end bound is set to an extreme value chosen by the realtime flag.
        var endDate = _fragment.IsRealTimeChanel ? DateTime.MaxValue : DateTime.MinValue;
        SetCameraPosition(_fragment.CameraId, _fragment.IsRealTimeChanel, currentMoment, endDate);
    }

    public void OnNoData()
    {
        if (_fragment == null)
        {
            return;
        }

        // Restarts the same archive from the last reported time; if no time was reported yet,
        // nothing happens.
        if (_lastSetPosition.HasValue)
        {
            var playbackParams = new PlaybackParams(_fragment.CameraId, _lastSetPosition.Value, _fragment.IsRealTimeChanel);
            _lastSetPosition = null;
            _fragment = playbackParams;
            RemoteArchiveChanged(_streamArchiveInfo, _fragment);
        }
    }

    private void SetCameraPosition(Guid cameraId, bool isRealTimeChanel, DateTime startMoment, DateTime endMoment)
    {
        // Leaves out the archive now streaming; with no == overload, != compares references, not
        // Equals.
        var interestedFragments = ArchiveFragmentUtils.GetFragmentsWithinRange(
            _archiveDataCache.GetFragmentBatches().Where(arg => arg.ArchiveInfo != _streamArchiveInfo),
            endMoment, startMoment, isRealTimeChanel, CurrentPositionResetInterval);

        if (interestedFragments.Any())
        {
            var closestBoundaryItem = interestedFragments.First();
            // A first value of about double.MaxValue means no switch, and the current state is
            // kept.
            if (Math.Abs(closestBoundaryItem.Value - double.MaxValue) < 0.5)
            {
                return;
            }
            
            var playbackParams = new PlaybackParams(cameraId, startMoment, isRealTimeChanel);
            // Every switch resets the position, so the jump check begins again after the next two
            // reports.
            _lastSetPosition = null;
            _streamArchiveInfo = closestBoundaryItem.Key;
            _fragment = playbackParams;
            RemoteArchiveChanged(closestBoundaryItem.Key, playbackParams);
        }
    }

    private void ClearPlayback()
    {
        var handler = NoDataInArchive;
        if (handler != null)
        {
            handler();
        }
    }

    private void RemoteArchiveChanged(RemoteArchiveInfo remoteArchiveInfo, PlaybackParams playbackParams)
    {
        var handler = RemoteArchiveInfoChanged;
        if (handler != null)
        {
            handler(remoteArchiveInfo, playbackParams);
        }
    }

    public event Action NoDataInArchive;
    public event Action<RemoteArchiveInfo, PlaybackParams> RemoteArchiveInfoChanged;
    private DateTime? _lastSetPosition;
    private RemoteArchiveInfo _streamArchiveInfo;
    private PlaybackParams _fragment;
    /// <summary>
    /// Measured in seconds and compared against frame-time differences.
    /// </summary>
    private int CurrentPositionResetInterval;
    private readonly RemoteArchiveFragmentCache _archiveDataCache;
}

public class RemoteArchiveInfo : IEquatable<RemoteArchiveInfo>
{
    private const int DefaultFragmentSeconds = 15;

    public AuthInfo AuthInfo { get; private set; }
    public string BaseUrl { get; private set; }
    public ArchiveTypes ArchiveType { get; private set; }
    public int PublicId { get; private set; }
    public int FragmentSeconds { get; private set; }

    public RemoteArchiveInfo(string baseUrl, ArchiveTypes archiveType, AuthInfo authInfo, int publicId, int fragmentSeconds)
    {
        BaseUrl = baseUrl;
        AuthInfo = authInfo;
        ArchiveType = archiveType;
        PublicId = publicId;
        // Lengths below 15 are raised to it; for example, 5 becomes 15.
        FragmentSeconds = Math.Max(DefaultFragmentSeconds, fragmentSeconds);
    }

    public bool Equals(RemoteArchiveInfo other)
    {
        if (other == null)
        {
            return false;
        }
        // Two infos are equal when their URL and archive type match, whatever their credentials,
        // public id or fragment length.
        return other.BaseUrl == BaseUrl && ArchiveType == other.ArchiveType;
    }
}

class PlaybackParams
{
    public Guid CameraId { get; private set; }
    public bool IsRealTimeChanel { get; private set; }
    public DateTime StartDate { get; private set; }

    /// <summary>
    /// With no flag given, the channel is treated as realtime.
    /// </summary>
    public PlaybackParams(Guid cameraId, DateTime startDate, bool isRealTimeChanel = true)
    {
        CameraId = cameraId;
        IsRealTimeChanel = isRealTimeChanel;
        StartDate = startDate;
    }
}
