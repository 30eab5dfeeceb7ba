/*
 * Tracks which remote archive is currently feeding playback and where in it playback is.
 * StartReceiving builds a list of archive sources and hands it to an ArchiveSelectionController
 * together with a start position. The controller's events write the current archive type, servers
 * and timestamp into this object and switch the active flag. Frame timestamps from ProcessFrame,
 * and the Stop and Restart calls, are all passed on to that controller.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Gardalor;
using Gardalor.Archiving;
using Gardalor.Frames.Video;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.NewArchive;

internal class ArchiveFramesReceiver
{
    /// <summary>
    /// Время в архиве на текущий момент.
    /// </summary>
    public DateTime CurrentTimeStamp => _curArchiveTimestamp;
    private DateTime _curArchiveTimestamp;

    /// <summary>
    /// Тип текущего архива.
    /// </summary>
    public ArchiveTypes CurrentArchiveType => _curArchiveType;
    private ArchiveTypes _curArchiveType;

    /// <summary>
    /// Ссылки на сервера с текущим архивом.
    /// </summary>
    public ServerUrls CurrentUrls => _curUrls;
    private ServerUrls _curUrls;

    /// <summary>
    /// Идёт ли приём из архива.
    /// </summary>
    public bool IsActive => _opened;
    private bool _opened;

    /// <summary>
    /// Created in the constructor and never replaced, so the event subscriptions made there last
    /// for the object's whole life.
    /// </summary>
    private readonly ArchiveSelectionController _syncTarget;
    private readonly IServerConnectionService _remArcHelper;

    public ArchiveFramesReceiver(IServerConnectionService remArcHelper)
    {
        if (remArcHelper == null)
            throw new ArgumentNullException("remoteArchivesHelper");

        // The loader wraps the same connection service, so the controller reaches the servers
        // through the service passed in here.
        IEventDescriptorProvider provider = new RoughFragmentLoader(remArcHelper);
        _syncTarget = new ArchiveSelectionController(provider);
        _remArcHelper = remArcHelper;

        // ArchiveChanged fills in the type, servers and timestamp and sets the active flag.
        // Finished only clears the flag, so the last values can still be read afterwards.
        _syncTarget.ArchiveChanged += OnArchiveRangesChanged;
        _syncTarget.Finished += OnArchiveRangeNotInRange;
    }

    public void MarkInactive()
    {
        // Only the flag is cleared and the controller is not told, so a later ArchiveChanged event
        // sets it back to true.
        _opened = false;
    }

    public void ProcessFrame(Gardalor.Frames.Video.RawVideoFrame frame)
    {
        if (frame == null)
            throw new ArgumentNullException(nameof(frame));
        // The timestamp goes only to the controller. CurrentTimeStamp does not follow the frames
        // and changes only when the controller raises ArchiveChanged.
        _syncTarget.UpdateTimestamp(frame.TimeStamp);
    }

    public void Stop()
    {
        _syncTarget.FlushPending();
    }

    public void Restart()
    {
        _syncTarget.CommitPending();
    }

    public void StartReceiving(ArchiveFramesReceiverParams archiveFramesReceiverParams, ServerUrls urls, AuthInfo authInfo)
    {
        if (archiveFramesReceiverParams == null)
            throw new ArgumentNullException(nameof(archiveFramesReceiverParams));

        // IsActive reads false from here until the controller reports an archive, including when
        // no source is found below.
        _opened = false;
        List<RemoteArchiveInfo> current_range;
        // When servers are given, two sources are built for them without asking the service:
        // Archive2Depth is added first, then Archive1Depth, and they differ only in type and in
        // the third numeric argument.
        if (!urls.IsUrlsNullOrEmpty())
        {
            current_range = new List<RemoteArchiveInfo>();
            RemoteArchiveInfo archiveRange2 = new RemoteArchiveInfo(urls, ArchiveTypes.Archive2Depth,
                    authInfo, 0, 120);
            RemoteArchiveInfo archiveRange1 = new RemoteArchiveInfo(urls, ArchiveTypes.Archive1Depth,
                    authInfo, 20, 120);
            current_range.Add(archiveRange2); current_range.Add(archiveRange1);
        }
        else
            current_range = _remArcHelper.GetArchiveSources(archiveFramesReceiverParams.ChannelId, authInfo);

        // With no sources the controller is not started, and the type, servers and timestamp from
        // any earlier run are left as they were.
        if (current_range.Count == 0)
            return;

        PrintarchiveRange(current_range);
        StartRangesCalculation(current_range, archiveFramesReceiverParams);
    }

    private void OnArchiveRangesChanged(RemoteArchiveInfo remArcRange, PlaybackParams curPos)
    {
        _curArchiveType = remArcRange.ArchiveKind;
        _curUrls = remArcRange.Servers;
        // The start time of the position that the controller reports becomes the current archive
        // time.
        _curArchiveTimestamp = curPos.StartTime;
        _opened = true;
    }

    private void OnArchiveRangeNotInRange()
    {
        _opened = false;
    }

    private void StartRangesCalculation(List<RemoteArchiveInfo> remArcRanges, ArchiveFramesReceiverParams arcFramesReceiverParams)
    {
        // The start position is made from the channel, the timestamp of the video link and the
        // playback direction.
        PlaybackParams curArcPos =
               new PlaybackParams(arcFramesReceiverParams.ChannelId, arcFramesReceiverParams.VideoLink.timestmp, arcFramesReceiverParams.IsForward);

        _syncTarget.Start(curArcPos, remArcRanges);
    }

    private static void PrintarchiveRange(IEnumerable<RemoteArchiveInfo> remArcRanges)
    {
        StringBuilder str_builder = new StringBuilder("Found archives: ");
        foreach (RemoteArchiveInfo remArcRange in remArcRanges)
        {
            // A source with no servers is logged with an empty urls value, so one bad entry does
            // not stop the log line.
            string urls = remArcRange.Servers == null ?
                                string.Empty : remArcRange.Servers.ToString();
            str_builder.AppendFormat("urls={0},type={1}, prior={2}; ", urls, remArcRange.ArchiveKind, remArcRange.Rank);
        }
        ArchiveSourceProvider.Logger.LogDebug(str_builder.ToString());
    }
}
