/*
 * Streams archived frames from a server and forwards them to the frame distributor in batches.
 * Each connection is one request built from the inner archive receiver's current URL, time stamp
 * and archive type. The server sends each frame followed by its FrameLink, and a splitter object
 * closes each batch. Video and sound frames wait in paired frame/link lists until their splitter
 * arrives, then go out as one message. Timeouts and archive switches end only the current
 * connection and the loop reconnects; finishing, connection errors and other failures end
 * receiving, and a finally block then marks the distributor complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.Frames;
using Gardalor.Frames.Video;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using JetBrains.Annotations;
// The other version's names: the one-request client (065's RequestExecutor), the archive sources' logger.
using ServerRequestExecutor = Gardalor.ClientServer.RequestExecutor;
using ArchiveSourceService = ArchiveSourceProvider;

// ReSharper disable once CheckNamespace

public class RemoteArchiveFramesReceiver : ArchiveFramesReceiverBase
{
    /// <summary>
    /// Server URL handed to ServerUrls at start; it is null when the service was given none.
    /// </summary>
    private readonly string _forceServerUrl;

    /// <summary>
    /// Source of the URL, time stamp and archive type that every request targets; reconnections
    /// read all three from it again.
    /// </summary>
    private readonly ArchiveFramesReceiver _archiveReceiver;

    /// <summary>
    /// Time stamp of the last video frame reported to the archive receiver in this connection;
    /// while null, the next such frame also writes a first-frame debug line.
    /// </summary>
    private DateTime? _lastReceivedTime;

    private Gardalor.AuthInfo _authInfo;

    /// <summary>
    /// Video frames of the open batch; entry i pairs with _videoFrameLinks[i], because ProcessVideo
    /// adds both together.
    /// </summary>
    private readonly List<RawFrameWrapper> _rawVideoFrames = new List<RawFrameWrapper>();

    private readonly List<FrameLink> _videoFrameLinks = new List<FrameLink>();

    /// <summary>
    /// Sound frames of the open batch, paired by index with _soundFrameLinks in the same way.
    /// </summary>
    private readonly List<RawFrameWrapper> _rawSoundFrames = new List<RawFrameWrapper>();

    private readonly List<FrameLink> _soundFrameLinks = new List<FrameLink>();

    /// <summary>
    /// Environment.TickCount value of the last server activity, checked against the inactivity
    /// limit in ReceiveObject.
    /// </summary>
    private int _lastActivityTick = Environment.TickCount;

    /// <summary>
    /// Auth info and forced URL are kept for every request this receiver makes; the connection
    /// service is only passed on to the inner archive receiver.
    /// </summary>
    public RemoteArchiveFramesReceiver(ArchiveFramesReceiverParams receiverParams,
        Gardalor.Archiving.FrameCallback framesDistributor, int maxBufferedVideoFrames, Gardalor.AuthInfo authInfo, string forceServerUrl, IServerConnectionService remoteArchivesHelper)
        : base(receiverParams, framesDistributor, maxBufferedVideoFrames)
    {
        _authInfo = authInfo;
        _forceServerUrl = forceServerUrl;
        _archiveReceiver = new ArchiveFramesReceiver(remoteArchivesHelper);
    }

    /// <summary>
    /// The state must be ArchiveFramesReceiverParams; null or any other type is logged and ignored.
    /// </summary>
    protected override void ExecuteReceiving([CanBeNull] object state)
    {
        var receiverParams = state as ArchiveFramesReceiverParams;
        if (receiverParams == null)
        {
            ErrorReporter.LogError("Unexpected error in RemoteArchive Receiving");
            return;
        }
        try
        {
            ArchiveSourceService.Logger.LogDebug("Initialize: find archives");
            // CreateRequest reads the archive receiver's current URLs, time stamp and archive
            // type, so archive lookup has to start before the first request.
            _archiveReceiver.StartReceiving(receiverParams, new ServerUrls(_forceServerUrl), _authInfo);
            var isFirstAttempt = true;
            while (!IsStopping)
            {
                // The first attempt always connects; after that, a new connection is made only if
                // the archive receiver reports active again after the MarkInactive call below,
                // otherwise a frame-less video message ends playback.
                if (!isFirstAttempt && !_archiveReceiver.IsActive)
                {
                    ArchiveSourceService.Logger.LogDebug("Finish: no archives found");
                    FramesDistributor.SendMessage(new ArchiveFramesMessage(receiverParams.SessionId,
                        FrameTypes.Video));
                    break;
                }
                _archiveReceiver.MarkInactive();
                // The flag is cleared here, so only the very first request uses the caller's
                // search type.
                var request = CreateRequest(receiverParams, isFirstAttempt);
                isFirstAttempt = false;
                ArchiveSourceService.Logger.LogDebug(string.Format(
                    "Try connect: url={0}, timeLocal={1:O}, type={2}",
                    _archiveReceiver.CurrentUrls,
                    _archiveReceiver.CurrentTimeStamp.ToLocalTime(),
                    _archiveReceiver.CurrentArchiveType));
                using (var executor = new ServerRequestExecutor(request))
                {
                    ArchiveSourceService.Logger.LogDebug("Connected to archive");
                    try
                    {
                        // Each connection starts with empty buffers, a fresh activity tick and no
                        // last-received time, dropping any batch left over from an interrupted
                        // connection.
                        ResetState();
                        Gardalor.Frames.Video.RawVideoFrame lastVideoFrame = null;
                        while (!IsStopping)
                        {
                            // Null means the distributor could not take frames and ReceiveObject
                            // slept; the loop just polls again.
                            var received = ReceiveObject(executor);
                            if (received != null)
                            {
                                // A stop that arrives during the blocking receive drops the object
                                // without processing it.
                                if (IsStopping)
                                {
                                    break;
                                }
                                var frameWrapper = received as RawFrameWrapper;
                                if (frameWrapper != null)
                                {
                                    if (frameWrapper.IsVideoFrame())
                                    {
                                        // ProcessVideo reads the link that follows the frame; the
                                        // frame is remembered so that the next video splitter can
                                        // report its time.
                                        ProcessVideo(receiverParams, frameWrapper, executor);
                                        lastVideoFrame = (Gardalor.Frames.Video.RawVideoFrame) frameWrapper.Frame;
                                        continue;
                                    }
                                    if (frameWrapper.IsSoundFrame)
                                    {
                                        ProcessSound(receiverParams, frameWrapper, executor);
                                        continue;
                                    }
                                }
                                // Objects that are neither frames nor splitters are ignored.
                                var splitter = received as ServerTransferDataSplitter;
                                if (splitter != null)
                                {
                                    // IsVideoData is nullable: true closes a video batch, false a
                                    // sound batch, and null ends receiving after a frame-less
                                    // video message, with the finally block still marking
                                    // completion.
                                    if (splitter.IsVideoData == true)
                                    {
                                        ProcessVideoSplitter(splitter, receiverParams, lastVideoFrame);
                                        // Cleared so that a splitter with no new video frame
                                        // before it does not report the same frame twice.
                                        lastVideoFrame = null;
                                    }
                                    else if (splitter.IsVideoData == false)
                                    {
                                        ProcessSoundSplitter(splitter, receiverParams);
                                    }
                                    else
                                    {
                                        FramesDistributor.SendMessage(
                                            new ArchiveFramesMessage(receiverParams.SessionId, FrameTypes.Video));
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    catch (ReceiveTimeoutException timeoutEx)
                    {
                        // A timeout ends only this connection; the outer loop then decides whether
                        // to reconnect.
                        ArchiveSourceService.Logger.LogException(timeoutEx, "Timeout exception: " + timeoutEx.Message);
                    }
                    catch (ArchiveSwitchException)
                    {
                        // The last time is used only for logging; the loop reconnects from the
                        // archive receiver's current position, and frames buffered since the last
                        // splitter are dropped by the next ResetState.
                        string lastTime = _lastReceivedTime.HasValue
                            ? (_lastReceivedTime.Value).ToLocalTime().ToString("O")
                            : "";
                        ArchiveSourceService.Logger.LogInfo(
                            string.Format("Switch to another archive, last received localTime={0}",
                                lastTime));
                    }
                }
            }
        }
        catch (ArchiveFinishedException psBug)
        {
            // Covers end of archive, one-frame mode and a missing link; any message for these was
            // already sent where the exception was thrown.
            ArchiveSourceService.Logger.LogDebug("Finish: reason = " + psBug.Message);
        }
        catch (ServerConnectionException connEx)
        {
            ArchiveSourceService.Logger.LogException(connEx, "Finish: connection exception");
            // Connection failures and unexpected errors both send a frame-less video message
            // before ending.
            FramesDistributor.SendMessage(new ArchiveFramesMessage(receiverParams.SessionId,
                FrameTypes.Video));
        }
        catch (Exception ex)
        {
            ErrorReporter.ReportException(ex, "Unknown exception in RemoteArchive Receiving");
            ArchiveSourceService.Logger.LogException(ex, "Unknown exception in RemoteArchive Receiving");
            FramesDistributor.SendMessage(new ArchiveFramesMessage(receiverParams.SessionId,
                FrameTypes.Video));
        }
        finally
        {
            // Runs on every exit from the try, including the early return on a null splitter flag.
            FramesDistributor.SetCompleted(true);
        }
    }

    /// <summary>
    /// Copies the caller's parameters except the start link, the sound link and the search type.
    /// The link starts at the archive receiver's current time stamp, so a reconnection resumes
    /// there, and sound reuses it only if sound was requested. Example: with search type X and
    /// IsForward false, the first request uses X and every later one uses Backward.
    /// </summary>
    private ArchiveFramesRequest CreateRequest(ArchiveFramesReceiverParams receiverParams, bool isFirstAttempt)
    {
        var link = new FrameLink(receiverParams.ChannelId, _archiveReceiver.CurrentTimeStamp, null);
        var soundLink = receiverParams.SoundLink == null ? null : link;
        var searchType = isFirstAttempt ? receiverParams.SearchType : (receiverParams.IsForward ? SearchTypes.Forward : SearchTypes.Backward);
        var requestParams = new ArchiveFramesReceiverParams(receiverParams.GroupId, receiverParams.ChannelId, link,
            soundLink, receiverParams.SessionId, receiverParams.IsForward, receiverParams.Speed, receiverParams.CanSkipFrames, receiverParams.ForceOnlyI, receiverParams.ForceOnlyIfromDb,
            receiverParams.OneVideoFrameOnly, searchType, receiverParams.DisableOldArchive);
        // Sent to the current local URL with the current archive type, this receiver's buffer
        // limit and its auth info.
        return new ArchiveFramesRequest(_archiveReceiver.CurrentUrls.LocalUrl, requestParams, MaxBufferedVideoFrames,
            _authInfo, _archiveReceiver.CurrentArchiveType);
    }

    private void ResetState()
    {
        _lastActivityTick = Environment.TickCount;
        ClearVideoFrames();
        ClearSoundFrames();
        _lastReceivedTime = null;
    }

    /// <summary>
    /// Returns the next server object, or null after sleeping when the distributor cannot take
    /// frames. Time spent waiting on the consumer resets the activity tick, so it never counts as
    /// server inactivity.
    /// </summary>
    private object ReceiveObject(ServerRequestExecutor executor)
    {
        if (!FramesDistributor.CanAcceptFrames())
        {
            System.Threading.Thread.Sleep(IdleSleepInterval);
            // Waiting for playback is not server inactivity.
            _lastActivityTick = Environment.TickCount;
            return null;
        }
        // The limit of 15*1000 goes with an Environment.TickCount value, which counts
        // milliseconds; going past it restarts the archive receiver and drops the connection.
        if (TimeoutHelper.IsTimeout(_lastActivityTick, 15*1000))
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no activity detected");
        }
        var received = executor.ReceiveObject();
        _lastActivityTick = Environment.TickCount;
        // A null from the executor is treated as a broken stream: the archive receiver is
        // restarted and the connection dropped.
        if (received == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("received null object");
        }
        return received;
    }

    /// <summary>
    /// Reads the FrameLink the server sends right after a frame and stores the pair. A null read
    /// restarts the receiver and drops the connection, and any other object ends receiving after a
    /// frame-less video message.
    /// </summary>
    private void ProcessVideo(ArchiveFramesReceiverParams receiverParams,
        RawFrameWrapper rawUndecodedVideoFrame, ServerRequestExecutor srvConnection)
    {
        var received = srvConnection.ReceiveObject();
        _lastActivityTick = Environment.TickCount;
        if (received == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no link after video frame");
        }
        var link = received as FrameLink;
        if (link != null)
        {
            _rawVideoFrames.Add(rawUndecodedVideoFrame);
            _videoFrameLinks.Add(link);
            return;
        }
        FramesDistributor.SendMessage(new ArchiveFramesMessage(
            receiverParams.SessionId, FrameTypes.Video));
        throw new ArchiveFinishedException("no link after video frame");
    }

    /// <summary>
    /// Handles the frame-then-link sequence like ProcessVideo, but stores the pair in the sound
    /// lists.
    /// </summary>
    private void ProcessSound(ArchiveFramesReceiverParams receiverParams,
        RawFrameWrapper rawUndecodedSoundFrame, ServerRequestExecutor srvConnection)
    {
        var received = srvConnection.ReceiveObject();
        _lastActivityTick = Environment.TickCount;
        if (received == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no link after sound frame");
        }
        var link = received as FrameLink;
        if (link != null)
        {
            _rawSoundFrames.Add(rawUndecodedSoundFrame);
            _soundFrameLinks.Add(link);
            return;
        }
        FramesDistributor.SendMessage(new ArchiveFramesMessage(
            receiverParams.SessionId, FrameTypes.Video));
        throw new ArchiveFinishedException("no link after sound frame");
    }

    /// <summary>
    /// Closes a video batch. The archive receiver is first told either that data has ended or the
    /// last frame's time. If it then reports active, the batch is abandoned and
    /// ArchiveSwitchException makes the loop reconnect. Otherwise end of data sends a final message
    /// flagged true, or the buffered frames go out as one message carrying the last link.
    /// </summary>
    private void ProcessVideoSplitter(ServerTransferDataSplitter splitter,
        ArchiveFramesReceiverParams receiverParams, Gardalor.Frames.Video.RawVideoFrame lastVideoFrame)
    {
        if (splitter.IsEndOfData == true)
        {
            _archiveReceiver.Stop();
        }
        else if (lastVideoFrame != null)
        {
            if (!_lastReceivedTime.HasValue)
            {
                ArchiveSourceService.Logger.LogDebug(
                    string.Format("Received first videoframe, timeLocal={0:O}", lastVideoFrame.TimeStamp.ToLocalTime()));
            }
            _lastReceivedTime = lastVideoFrame.TimeStamp;
            _archiveReceiver.ProcessFrame(lastVideoFrame);
        }
        // Checked after Stop or ProcessFrame, so a switch takes precedence over both end of data
        // and sending the batch.
        if (_archiveReceiver.IsActive)
        {
            throw new ArchiveSwitchException();
        }
        if (splitter.IsEndOfData == true)
        {
            FramesDistributor.SendMessage(new ArchiveFramesMessage(receiverParams.SessionId,
                FrameTypes.Video, null, null, true));
            throw new ArchiveFinishedException("End Of Archive");
        }
        var sent = false;
        if (_rawVideoFrames.Any())
        {
            // The message is disposed after sending; ToArray builds a new array, so the lists can
            // be cleared right after.
            using (var message = new ArchiveFramesMessage(receiverParams.SessionId, FrameTypes.Video,
                new FrameRef(_rawVideoFrames.ToArray(), receiverParams.ChannelId), _videoFrameLinks.Last()))
            {
                FramesDistributor.SendMessage(message);
                sent = true;
            }
        }
        ClearVideoFrames();
        // In one-frame mode the first non-empty batch ends receiving; empty batches do not count.
        if (sent && receiverParams.OneVideoFrameOnly)
        {
            throw new ArchiveFinishedException("downloaded one video frame only");
        }
    }

    private void ProcessSoundSplitter(ServerTransferDataSplitter splitter,
        ArchiveFramesReceiverParams receiverParams)
    {
        // The sound end-of-data marker is ignored; only video decides when the archive ends. An
        // empty batch sends nothing.
        if (splitter.IsEndOfData != true && _rawSoundFrames.Any())
        {
            using (
                var message = new ArchiveFramesMessage(receiverParams.SessionId, FrameTypes.Sound,
                    new FrameRef(_rawSoundFrames.ToArray(), receiverParams.ChannelId),
                    _soundFrameLinks.Last()))
            {
                FramesDistributor.SendMessage(message);
            }
            ClearSoundFrames();
        }
    }

    /// <summary>
    /// DelConsumersForIEnumerable runs over the wrappers before the lists drop them, and both lists
    /// are cleared together so frames and links stay aligned.
    /// </summary>
    private void ClearVideoFrames()
    {
        RawFramesExtensions.DelConsumersForIEnumerable(_rawVideoFrames);
        _rawVideoFrames.Clear();
        _videoFrameLinks.Clear();
    }

    private void ClearSoundFrames()
    {
        RawFramesExtensions.DelConsumersForIEnumerable(_rawSoundFrames);
        _rawSoundFrames.Clear();
        _soundFrameLinks.Clear();
    }

    /// <summary>
    /// Ends receiving for good; it is caught outside the connection loop.
    /// </summary>
    private class ArchiveFinishedException : Exception
    {
        public ArchiveFinishedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Ends only the current connection; it is caught inside the loop.
    /// </summary>
    private class ReceiveTimeoutException : Exception
    {
        public ReceiveTimeoutException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown when the archive receiver is active after a video splitter; the loop reconnects.
    /// </summary>
    private class ArchiveSwitchException : Exception
    {
    }
}
