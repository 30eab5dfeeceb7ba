/*
 * Drives playback of a channel's remote archive through a PlaybackScheduler, which it builds over
 * an ArchiveFragmentLoader that shares the same archives helper. ReceiveArchiveFrames chooses the
 * archives, logs them and hands them to the scheduler together with the channel, start timestamp
 * and direction. When the server URL is given, two fixed archives at that URL are used; otherwise
 * the helper's list for the channel is used. The scheduler's PlaybackStarted event fills
 * ArchiveType, ServerUrl and CurrentTimestamp and sets IsActive, and PlaybackStopped clears
 * IsActive. Start, Stop and ProcessFrame only forward calls to the scheduler.
 */
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using System;
using System.Collections.Generic;
using System.Text;

internal class RemoteArchiveReceiver
{
    /// <summary>
    /// Set only when playback starts, to that playback's start time; incoming frames do not move
    /// it.
    /// </summary>
    private DateTime _currentTimestamp;
    private ArchiveTypes _archiveType;
    private string _serverUrl;
    private bool _isActive;
    private readonly IArchiveReceiverCallbacks _playbackScheduler;
    private readonly IRemoteArchivesHelper _remoteArchivesHelper;

    public DateTime CurrentTimestamp
    {
        get
        {
            return _currentTimestamp;
        }
        private set
        {
            _currentTimestamp = value;
        }
    }

    public ArchiveTypes ArchiveType
    {
        get
        {
            return _archiveType;
        }
        private set
        {
            _archiveType = value;
        }
    }

    public string ServerUrl
    {
        get
        {
            return _serverUrl;
        }
        private set
        {
            _serverUrl = value;
        }
    }

    public RemoteArchiveReceiver(IRemoteArchivesHelper remoteArchivesHelper)
    {
        if (remoteArchivesHelper == null)
        {
            throw new ArgumentNullException("remoteArchivesHelper");
        }

        IFragmentsGrouper fragmentsGrouper = new ArchiveFragmentLoader(remoteArchivesHelper);

        _playbackScheduler = new PlaybackScheduler(fragmentsGrouper);

        _remoteArchivesHelper = remoteArchivesHelper;

        // Subscribed once here, so the public properties always describe the most recently started
        // playback.
        _playbackScheduler.PlaybackStarted += new Action<RemoteArchiveInfo, PlaybackParams>(OnPlaybackStarted);

        _playbackScheduler.PlaybackStopped += new Action(OnPlaybackStopped);
    }

    public bool IsActive
    {
        get
        {
            return _isActive;
        }
    }

    /// <summary>
    /// Clears only the flag and tells the scheduler nothing, so a later PlaybackStarted sets it
    /// true again.
    /// </summary>
    public void Deactivate()
    {
        _isActive = false;
    }

    public void ProcessFrame(RawVideoFrame frame)
    {
        if (frame == null)
        {
            throw new ArgumentNullException("frame");
        }

        _playbackScheduler.SetLastFrameTime(frame.TimeStamp);
    }

    public void Start()
    {
        // Start forwards to the scheduler's OnEndOfData and Stop to OnNoData; neither changes this
        // class's own state.
        _playbackScheduler.OnEndOfData();
    }

    public void Stop()
    {
        _playbackScheduler.OnNoData();
    }

    public void ReceiveArchiveFrames(ArchiveFramesReceiverParams archiveFramesReceiverParams, string serverUrl, AuthInfo authInfo)
    {
        if (archiveFramesReceiverParams == null)
        {
            throw new ArgumentNullException("archiveFramesReceiverParams");
        }

        // Cleared first, so IsActive reads false until the scheduler starts the new playback, and
        // it stays false if no archive is found.
        _isActive = false;

        List<RemoteArchiveInfo> archives;

        if (!string.IsNullOrEmpty(serverUrl))
        {
            archives = new List<RemoteArchiveInfo>();

            // The helper is not consulted here. Both entries share the URL, credentials and last
            // argument and differ only in type and the 0 versus 20 argument.
            RemoteArchiveInfo fragmentsArchive = new RemoteArchiveInfo(serverUrl, ArchiveTypes.FragmentsIndex, authInfo, 0, 120);
            RemoteArchiveInfo pudgeArchive = new RemoteArchiveInfo(serverUrl, ArchiveTypes.PudgeFragmentsIndex, authInfo, 20, 120);

            archives.Add(fragmentsArchive);
            archives.Add(pudgeArchive);
        }
        else
        {
            archives = _remoteArchivesHelper.GetFragments(archiveFramesReceiverParams.ChannelId, authInfo);
        }

        // An empty list returns silently: nothing is logged and the scheduler is not called.
        if (archives.Count == 0)
        {
            return;
        }

        LogArchives(archives);

        StartPlayback(archives, archiveFramesReceiverParams);
    }

    private void OnPlaybackStarted(RemoteArchiveInfo archive, PlaybackParams playbackParams)
    {
        ArchiveType = archive.ArchiveType;

        ServerUrl = archive.Url;

        CurrentTimestamp = playbackParams.StartTime;

        _isActive = true;
    }

    private void OnPlaybackStopped()
    {
        _isActive = false;
    }

    private void StartPlayback(List<RemoteArchiveInfo> archives, ArchiveFramesReceiverParams receiverParams)
    {
        // Playback begins at the timestamp of the requested video link, in the direction IsForward
        // gives.
        PlaybackParams playbackParams = new PlaybackParams(receiverParams.ChannelId, receiverParams.VideoLink.timestmp, receiverParams.IsForward);

        _playbackScheduler.AddFragments(playbackParams, archives);
    }

    private static void LogArchives(IEnumerable<RemoteArchiveInfo> archives)
    {
        StringBuilder message = new StringBuilder("Found archives: ");

        foreach (RemoteArchiveInfo archive in archives)
        {
            // Two archives give two "url=…,type=…, prior=…; " segments after the prefix, written
            // as a single debug message.
            message.AppendFormat("url={0},type={1}, prior={2}; ", archive.Url, archive.ArchiveType, archive.Priority);
        }

        ArchiveSourceService.Logger.LogDebug(message.ToString());
    }
}
