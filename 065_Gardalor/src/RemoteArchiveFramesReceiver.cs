/*
 * Runs a worker that downloads frames from a remote archive and passes them to the frame
 * distributor in batches. The ArchiveFramesReceiver helper holds the current URLs, timestamp and
 * archive type; each pass of the outer loop builds a request from them, opens a connection and
 * reads objects until a timeout, an archive switch or the end of data. Every frame is followed by
 * a FrameLink and the two are buffered together, and a splitter object then flushes the buffered
 * video or sound as one FrameBatchMessage. Private exceptions carry control out of the read loop:
 * a timeout or a switch starts the next pass, and a finish ends the worker. On every exit after
 * the parameter check, the distributor is marked completed.
 */
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.Config;
using Gardalor.ClientServer;
using Gardalor.ClientServer.ClientLib;
using Gardalor.ClientServer.Config;
using Gardalor.Frames;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.Logging;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using System;
using System.Linq;

/// <summary>
/// Загрузчик фрагментов удалённого архива
/// </summary>
public class RemoteArchiveFramesReceiver : FramesReceiverBase
{
    #region Локальные классы исключений

    /// <summary>
    /// Ends the whole download. It is caught outside the outer loop, which only logs it, so the
    /// thrower must send any final batch message itself.
    /// </summary>
    private class ReceivingFinishedException : Exception
    {
        public ReceivingFinishedException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Сигнализирует об истекании таймаута ожидания кадра
    /// </summary>
    private class ReceiveTimeoutException : Exception
    {
        /// <summary>
        /// Thrown after the helper has been restarted. It is caught inside the outer loop, so the
        /// loop can open a new connection if the helper is active.
        /// </summary>
        public ReceiveTimeoutException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// Сигнализирует о том, что в связи с завершением интервала времени до которого грузить стоит
    /// переключиться на следующий сегмент архива
    /// </summary>
    private class ArchiveSwitchException : Exception
    {
        /// <summary>
        /// Caught inside the outer loop, which then builds the next request from the helper's
        /// updated timestamp, URLs and archive type.
        /// </summary>
        public ArchiveSwitchException()
        {
        }
    }

    #endregion

    #region Свойства и поля

    /// <summary>
    /// Строковые адреса серверов и пользователя для работы архива
    /// </summary>
    private readonly ServerUrls _serverUrls;

    /// <summary>
    /// The outer loop reads this helper's IsActive flag to decide whether another connection pass
    /// is needed.
    /// </summary>
    private readonly ArchiveFramesReceiver _archiveReceiver;
    /// <summary>
    /// Set from the last video frame confirmed by a splitter. It is null until the first such frame
    /// on each connection and is used only for logging.
    /// </summary>
    private DateTime? _lastReceivedFrameTime;
    private AuthInfo _authInfo;

    /// <summary>
    /// Frames and links live in parallel lists: each frame is added together with its link, so the
    /// last link always belongs to the last frame.
    /// </summary>
    private readonly System.Collections.Generic.List<RawFrameWrapper> _rawVideoFrames = new System.Collections.Generic.List<RawFrameWrapper>();

    private readonly System.Collections.Generic.List<FrameLink> _videoFrameLinks = new System.Collections.Generic.List<FrameLink>();
    private readonly System.Collections.Generic.List<RawFrameWrapper> _rawSoundFrames = new System.Collections.Generic.List<RawFrameWrapper>();
    private readonly System.Collections.Generic.List<FrameLink> _soundFrameLinks = new System.Collections.Generic.List<FrameLink>();
    /// <summary>
    /// Tick of the last read or back-pressure wait. ReadNextObject restarts the helper once 15000
    /// ms pass without an update.
    /// </summary>
    private Int32 _lastActivityTick = Environment.TickCount;

    #endregion

    #region Конструкторы

    /// <summary>
    /// serverUrls comes straight from the caller and may be null; it is handed unchanged to
    /// StartReceiving.
    /// </summary>
    public RemoteArchiveFramesReceiver(ArchiveFramesReceiverParams receiverParams, FrameCallbackBase framesDistributor, Int32 maxBufferedVideoFrames, AuthInfo authInfo, ServerUrls serverUrls, IServerConnectionService connectionService)
        : base(receiverParams, framesDistributor, maxBufferedVideoFrames)
    {
        _authInfo = authInfo;
        _serverUrls = serverUrls;
        _archiveReceiver = new ArchiveFramesReceiver(connectionService);
    }

    #endregion

    #region Запуск работоспособного потока!

    /// <summary>
    /// If the parameter is not ArchiveFramesReceiverParams, the method reports an error and returns
    /// before the try block, so SetCompleted is not called.
    /// </summary>
    protected override void ArchiveDownloadFramesWorkFunc(ThreadArgs threadArgs)
    {
        var loaderParams = (threadArgs.Parameter as ArchiveFramesReceiverParams);
        if (loaderParams == null)
        {
            ErrorLogger.ReportError("Unexpected error in RemoteArchive Receiving");
            return;
        }

        try
        {
            ArchiveSourceProvider.Logger.LogDebug("Initialize: find archives");
            // Must run before CreateRequest, which reads the helper's current timestamp, URLs and
            // archive type.
            _archiveReceiver.StartReceiving(loaderParams, _serverUrls, _authInfo);

            var firstLoop = true;
            while (threadArgs.IsNotCanceled && !IsStopRequested)
            {
                // The check is skipped on the first pass. On later passes, a helper that stayed
                // inactive through the previous connection means there is no further archive, so
                // the worker sends an empty video batch and stops.
                if (!firstLoop && !_archiveReceiver.IsActive) 
                { // Нет новых архивов
                    ArchiveSourceProvider.Logger.LogDebug("Finish: no archives found");
                    FrameDistributorField.SendMessage(new FrameBatchMessage(loaderParams.SessionId, FrameTypes.Video));
                    return;
                }
                // Cleared before each connection, so only a reactivation during this pass keeps
                // the outer loop going.
                _archiveReceiver.MarkInactive();
                ArchiveFramesRequest req = CreateRequest(loaderParams, firstLoop);
                firstLoop = false;
                ArchiveSourceProvider.Logger.LogDebug(String.Format("Try connect: url={0}, timeLocal={1:O}, type={2}", _archiveReceiver.CurrentUrls, _archiveReceiver.CurrentTimeStamp.ToLocalTime(), _archiveReceiver.CurrentArchiveType));
                // The connection is disposed at the end of each pass, including when one of the
                // exceptions below leaves the read loop.
                using (ArchiveServerConnection srvConnection = new ArchiveServerConnection(req))
                {
                    ArchiveSourceProvider.Logger.LogDebug("Connected to archive");

                    try
                    {
                        // Per-connection reset, so that frames buffered on an earlier connection
                        // are not sent with this one.
                        ResetState();

                        // Holds the last video frame read since the previous video splitter. If
                        // several arrive, only the last one is handed to the helper.
                        RawVideoFrame prevVideoFrame = null;
                        while (threadArgs.IsNotCanceled && !IsStopRequested)
                        {
                            // Обработка случаев break и continue
                            var readObj = ReadNextObject(srvConnection);
                            // Null means the distributor is applying back-pressure; looping again
                            // rechecks cancellation before the next attempt.
                            if (readObj == null) continue;
                            if (IsStopRequested) break;

                            if (readObj is RawFrameWrapper)
                            {
                                var rawUndecodedFrame = (RawFrameWrapper)readObj;
                                if (rawUndecodedFrame.IsVideoFrame())
                                {
                                    ProcessVideo(loaderParams, rawUndecodedFrame, srvConnection);
                                    prevVideoFrame = (RawVideoFrame)rawUndecodedFrame.Frame;
                                }
                                else if (rawUndecodedFrame.IsSoundFrame())
                                {
                                    ProcessSound(loaderParams, rawUndecodedFrame, srvConnection);
                                }
                            }
                            else if (readObj is ServerTransferDataSplitter)
                            {
                                var transferDataSplitter = (ServerTransferDataSplitter)readObj;
                                // IsVideoData is a nullable bool: true selects video, false
                                // selects sound, and null ends the worker after an empty video
                                // batch.
                                if (transferDataSplitter.IsVideoData == true)
                                {
                                    ProcessVideoSplitter(transferDataSplitter, loaderParams, prevVideoFrame);
                                    prevVideoFrame = null;
                                }
                                else if (transferDataSplitter.IsVideoData == false)
                                {
                                    ProcessSoundSplitter(transferDataSplitter, loaderParams);
                                }
                                else
                                {
                                    FrameDistributorField.SendMessage(new FrameBatchMessage(loaderParams.SessionId, FrameTypes.Video));
                                    return;
                                }
                            }

                        }
                    }
                    catch (ReceiveTimeoutException fex)
                    {
                        // After logging, the outer loop continues and reconnects if the helper is
                        // active.
                        ArchiveSourceProvider.Logger.LogException(fex, "Timeout exception: " + fex.Message);
                    }
                    catch (ArchiveSwitchException fx)
                    {
                        var receivedTimeStr = _lastReceivedFrameTime.HasValue ? _lastReceivedFrameTime.Value.ToLocalTime().ToString("O") : "";
                        ArchiveSourceProvider.Logger.LogInfo(String.Format("Switch to another archive, last received localTime={0}", receivedTimeStr));
                        // пока что зацикливаем цикл
                    }
                }
            }
        }
        catch (ReceivingFinishedException fx)
        {
            ArchiveSourceProvider.Logger.LogDebug("Finish: reason = " + fx.Message);
        }
        catch (ServerConnectionException fcon)
        {
            // Connection failures are not retried; the worker sends an empty video batch and ends.
            ArchiveSourceProvider.Logger.LogException(fcon, "Finish: connection exception");
            FrameDistributorField.SendMessage(new FrameBatchMessage(loaderParams.SessionId, FrameTypes.Video));
        }
        catch (Exception ferr)
        {
            // Any other failure also ends the worker after an empty video batch.
            ErrorLogger.ReportException(ferr, "Unknown exception in RemoteArchive Receiving");
            ArchiveSourceProvider.Logger.LogException(ferr, "Unknown exception in RemoteArchive Receiving");
            FrameDistributorField.SendMessage(new FrameBatchMessage(loaderParams.SessionId, FrameTypes.Video));
        }
        finally
        {
            // This also runs after the returns inside the try block.
            FrameDistributorField.SetCompleted(true);
        }
    }

    /// <summary>
    /// Builds the parameters for the next connection from the caller's parameters, starting at the
    /// helper's current timestamp.
    /// </summary>
    private ArchiveFramesRequest CreateRequest(ArchiveFramesReceiverParams receiverParams, Boolean isFirstRequest)
    {
        var linkToDownload = new FrameLink(receiverParams.ChannelId, _archiveReceiver.CurrentTimeStamp);
        // When the caller asked for sound, the sound link reuses the video link, so both streams
        // start from the same position.
        var linkToSoundOfDownload = receiverParams.SoundLink == null ? null : linkToDownload;
        // The first request uses the caller's search type. Later requests use NearestFrame when
        // moving forward and NearestIFrame when moving backward.
        var st = isFirstRequest ? receiverParams.SearchType : receiverParams.IsForward ? SearchTypes.NearestFrame : SearchTypes.NearestIFrame;
        var arcReqParams = new ArchiveFramesReceiverParams(receiverParams.GroupId, receiverParams.ChannelId, linkToDownload, linkToSoundOfDownload, receiverParams.SessionId, receiverParams.IsForward, receiverParams.Speed, receiverParams.CanSkipFrames, receiverParams.ForceOnlyI, receiverParams.ForceOnlyIfromDb, receiverParams.OneVideoFrameOnly, st, receiverParams.DisableOldArchive);
        var req = new ArchiveFramesRequest(_archiveReceiver.CurrentUrls, arcReqParams, MaxBufferedVideoFrames, _authInfo, _archiveReceiver.CurrentArchiveType);
        return req;
    }

    private void ResetState()
    {
        _lastActivityTick = Environment.TickCount;
        ClearVideoBuffers();
        ClearSoundBuffers();
        _lastReceivedFrameTime = null;
    }

    /// <summary>
    /// Returns null only during back-pressure. Otherwise it returns a non-null object or throws
    /// ReceiveTimeoutException after restarting the helper.
    /// </summary>
    private Object ReadNextObject(ArchiveServerConnection connection)
    {
        // Back-pressure: while playback cannot accept frames, nothing is read and the stall timer
        // is held at the current tick.
        if (!FrameDistributorField.CanAcceptFrames())
        {
            Thread.Sleep(SleepIntervalMs);
            _lastActivityTick = Environment.TickCount;
            return null;
        }
        // The 15000 ms stall limit counts from the last read or back-pressure wait. Time spent
        // waiting under back-pressure never counts toward it.
        if (TimeoutHelper.IsTimeout(_lastActivityTick, 15000))
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no activity detected");
        }
        var readObj = connection.ReadObject();
        _lastActivityTick = Environment.TickCount;
        // A null from the connection is treated as a stall: the helper is restarted and the outer
        // loop gets a chance to reconnect.
        if (readObj == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("received null object");
        }
        return readObj;
    }

    /// <summary>
    /// Обработка пришедшего видеокадра
    /// </summary>
    private void ProcessVideo(ArchiveFramesReceiverParams receiverParams, RawFrameWrapper rawUndecodedVideoFrame, ArchiveServerConnection srvConnection)
    {
        // Метаданные (всегда после кадра)
        var metaObj = srvConnection.ReadObject();
        // Reading the link counts as activity for the stall timer.
        _lastActivityTick = Environment.TickCount;
        if (metaObj == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no link after video frame");
        }
        else
        {
            // Метаданные - ссылка на кадр
            var lin = metaObj as FrameLink;
            // The frame is stored only when its link arrives, which keeps the two lists aligned
            // for ProcessVideoSplitter.
            if (lin != null)
            {
                _rawVideoFrames.Add(rawUndecodedVideoFrame);
                _videoFrameLinks.Add(lin);
            }
            else
            {
                // Any object other than a link in this position ends the whole download after an
                // empty batch.
                FrameDistributorField.SendMessage(new FrameBatchMessage(receiverParams.SessionId, FrameTypes.Video));
                throw new ReceivingFinishedException("no link after video frame");
            }
        }
    }

    /// <summary>
    /// Works like ProcessVideo but fills the sound buffers. A missing link restarts the helper and
    /// reconnects, and a non-link object ends the download.
    /// </summary>
    private void ProcessSound(ArchiveFramesReceiverParams receiverParams, RawFrameWrapper rawUndecodedSoundFrame, ArchiveServerConnection srvConnection)
    {
        // Метаданные (всегда после кадра)
        var metaObj = srvConnection.ReadObject();
        _lastActivityTick = Environment.TickCount;
        if (metaObj == null)
        {
            _archiveReceiver.Restart();
            throw new ReceiveTimeoutException("no link after sound frame");
        }
        else
        {
            // Метаданные - ссылка на кадр
            var lin = metaObj as FrameLink;
            if (lin != null)
            {
                _rawSoundFrames.Add(rawUndecodedSoundFrame);
                _soundFrameLinks.Add(lin);
            }
            else
            {
                FrameDistributorField.SendMessage(new FrameBatchMessage(receiverParams.SessionId, FrameTypes.Video));
                throw new ReceivingFinishedException("no link after sound frame");
            }
        }
    }

    /// <summary>
    /// Handles a video splitter in order: end-of-data stops the helper, otherwise the last video
    /// frame goes to the helper. Then it checks for a switch, then for the final message, and
    /// finally flushes the buffered video.
    /// </summary>
    private void ProcessVideoSplitter(ServerTransferDataSplitter splitter, ArchiveFramesReceiverParams receiverParams, RawVideoFrame prevVideoFrame)
    {
        if (splitter.IsEndOfData == true)
        {
            _archiveReceiver.Stop();
        }
        else if (prevVideoFrame != null)
        {
            if (_lastReceivedFrameTime == null)
            {
                ArchiveSourceProvider.Logger.LogDebug(String.Format("Received first videoframe, timeLocal={0:O}", prevVideoFrame.TimeStamp.ToLocalTime()));
            }
            _lastReceivedFrameTime = prevVideoFrame.TimeStamp;
            _archiveReceiver.ProcessFrame(prevVideoFrame);
        }
        // If the helper became active, the method throws before sending, and the buffered frames
        // are cleared by ResetState on the next connection. This check also comes before the
        // end-of-data check, so a stop that leaves the helper active still leads to a switch.
        if (_archiveReceiver.IsActive) throw new ArchiveSwitchException();
        if (splitter.IsEndOfData == true)
        {
            // The last message carries no frames and has its final flag set to true.
            FrameDistributorField.SendMessage(new FrameBatchMessage(receiverParams.SessionId, FrameTypes.Video, null, null, true));
            throw new ReceivingFinishedException("End Of Archive");
        }
        Boolean sent = false;
        // Отвечаем только в случае накопления кадров
        if (_rawVideoFrames.Any())
        {
            // One message carries all buffered frames plus the link of the last one, and it is
            // disposed right after it is sent.
            using (var message = new FrameBatchMessage(receiverParams.SessionId, FrameTypes.Video, new FrameRef(_rawVideoFrames.ToArray(), receiverParams.ChannelId), _videoFrameLinks.Last()))
            {
                FrameDistributorField.SendMessage(message);
                sent = true;
            }
        }
        // The buffers are cleared whether or not anything was sent, so each batch holds only
        // frames received since the previous video splitter.
        ClearVideoBuffers();
        // The stop happens only after a non-empty batch is sent, and that batch may hold more than
        // one frame.
        if (sent && receiverParams.OneVideoFrameOnly) throw new ReceivingFinishedException("downloaded one video frame only");
    }

    private void ProcessSoundSplitter(ServerTransferDataSplitter splitter, ArchiveFramesReceiverParams receiverParams)
    {
        // An empty batch sends nothing.
        if (splitter.IsEndOfData != true && _rawSoundFrames.Any())
        {
            using (var message = new FrameBatchMessage(receiverParams.SessionId, FrameTypes.Sound, new FrameRef(_rawSoundFrames.ToArray(), receiverParams.ChannelId), _soundFrameLinks.Last()))
            {
                FrameDistributorField.SendMessage(message);
            }
            ClearSoundBuffers();
        }
    }

    private void ClearVideoBuffers()
    {
        // Called on the frames before the list drops them.
        _rawVideoFrames.DelConsumersForIEnumerable();
        _rawVideoFrames.Clear();
        _videoFrameLinks.Clear();
    }

    private void ClearSoundBuffers()
    {
        _rawSoundFrames.DelConsumersForIEnumerable();
        _rawSoundFrames.Clear();
        _soundFrameLinks.Clear();
    }

    #endregion
}
