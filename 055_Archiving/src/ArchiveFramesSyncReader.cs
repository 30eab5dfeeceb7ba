/*
 * Reads the video and sound frames of one archive channel on a background thread and feeds them,
 * in playback order, into a shared result queue as a frame, then its link, then usually a
 * ServerTransferDataSplitter marker. A pass takes one of two paths. On the first pass at high
 * speed or in I-frame-only mode, PreLoadLinks loads video frame links ahead and then fetches
 * frames one link at a time. Otherwise InitWorkers primes a video reader and a sound reader, and
 * ReadFramesLoop interleaves them by timestamp. Both paths pause while the queue is too full, and
 * they stop when Stop sets the shared cancel flag. FrameCursor walks parallel arrays of frames and
 * links with one shared index.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Gardalor;
using Gardalor.Archiving;
using Gardalor.ClientServer;
using Gardalor.NewArchive;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;
using CommonTools.DataQueue;

/// <summary>
/// Получение последовательного доступа к видео- и аудиопоследовательностям одного канала архива.
/// </summary>
public class ArchiveFramesSyncReader : IDisposable
{
    /// <summary>
    /// Archive source for both paths; its HasRawSource and ArchiveSource also decide whether the
    /// first pass may use preloading.
    /// </summary>
    private readonly ReaderSource _archive;
    private readonly ArchiveTypes _archiveType;
    private readonly ArchiveFramesReceiverParams _receiverParams;
    /// <summary>
    /// Shared output queue, filled only by the worker thread; the consumer reads each frame and
    /// link followed by a splitter marker.
    /// </summary>
    private readonly DataQueue<object> _resultQueue;
    /// <summary>
    /// Throttling threshold in video frames: ReadFramesLoop pauses at this many queued video
    /// frames, PreLoadLinks at four times this, and it is also the batch size the readers request.
    /// </summary>
    private readonly int _resultQueueSize;

    /// <summary>
    /// Set by Stop from another thread; volatile so the worker loops see it on their next check.
    /// </summary>
    private volatile bool _canceled;
    /// <summary>
    /// Window of preloaded video frame links, consumed from _preLoadedLinksReadIndex onward;
    /// UtilizeLinksBufferWithTailData appends to its tail and drops the consumed head.
    /// </summary>
    private List<FrameLink> _preLoadedLinks;
    private int _preLoadedLinksReadIndex;

    /// <summary>
    /// Starts true and is cleared only in the worker's finally block, so a caller can poll it to
    /// learn that the thread has ended for any reason.
    /// </summary>
    public volatile bool IsRunning = true;

    /// <summary>
    /// receiverParams, its VideoLink and resultQueue must be non-null; archive is stored without a
    /// check.
    /// </summary>
    public ArchiveFramesSyncReader(ReaderSource archive, ArchiveFramesReceiverParams receiverParams,
        DataQueue<object> resultQueue, int resultQueueSize, ArchiveTypes archiveType = ArchiveTypes.PrimaryStorage)
    {
        if (receiverParams == null)
        {
            throw new ArgumentNullException("receiverParams");
        }
        if (receiverParams.VideoLink == null)
        {
            throw new ArgumentException("receiverParams.VideoLink == null");
        }
        if (resultQueue == null)
        {
            throw new ArgumentNullException("resultQueue");
        }

        this._archive = archive;
        this._archiveType = archiveType;
        this._receiverParams = receiverParams;
        this._resultQueue = resultQueue;
        this._resultQueueSize = resultQueueSize;
    }

    /// <summary>
    /// Finalization goes through Dispose to Stop, which only sets the flag and clears the queue.
    /// </summary>
    ~ArchiveFramesSyncReader()
    {
        Dispose();
    }

    /// <summary>
    /// Освободить занятые ресурсы.
    /// </summary>
    public void Dispose()
    {
        Stop();
    }

    /// <summary>
    /// Runs the worker on a thread named after the session, group, channel and the start timestamp
    /// in round-trip "o" format; VideoLink is non-null because the constructor checks it.
    /// </summary>
    public void StartReading()
    {
        ThreadWrapper.Run(ReadFromArchiveWorkFunc,
            string.Format("ArchiveReadFramesSyncManager. sessionId={0}, groupId={1}, channelId={2}, searchTimeUtc={3}",
                _receiverParams.SessionId, _receiverParams.GroupId, _receiverParams.ChannelId,
                _receiverParams.VideoLink.timestmp.ToString("o")));
    }

    /// <summary>
    /// Does not wait for the worker: the loops check _canceled only between steps, so items may
    /// still be enqueued after Clear until the next check.
    /// </summary>
    public void Stop()
    {
        _canceled = true;
        _resultQueue.Clear();
    }

    private void ReadFromArchiveWorkFunc(ThreadArgs threadArgs)
    {
        try
        {
            // True when the old archive is disabled, the storage is not primary, a raw source
            // exists, or the start time is outside the I-frames cache; it is passed to both
            // readers and rules out the preload path.
            var backForwardRepeat = _receiverParams.DisableOldArchive || _archiveType != ArchiveTypes.PrimaryStorage ||
                                    _archive.HasRawSource ||
                                    _archive.ArchiveSource.IsOutsideIFramesCache(_receiverParams.ChannelId,
                                        _receiverParams.VideoLink.timestmp);

            // Runs at most two passes: if the flag starts false and playback is forward, a second
            // pass follows with the flag set to true; if it starts true, or playback is backward,
            // one pass ends the loop.
            while (threadArgs.IsNotCanceled)
            {
                ReadFromArchive(backForwardRepeat);
                if (_canceled) return;

                if (backForwardRepeat || !_receiverParams.IsForward) return;
                backForwardRepeat = true;
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the thread after logging; finally still clears IsRunning.
            ErrorReporter.LogError(ex, "dfsdwegerfidfgkfgkdfdfl");
        }
        finally
        {
            IsRunning = false;
        }
    }

    /// <summary>
    /// Creates a video reader and a sound reader for the channel on every pass and disposes both at
    /// its end, even when the preload path leaves them unused.
    /// </summary>
    private void ReadFromArchive(bool backForwardRepeat)
    {
        try
        {
            using (var videoResult = ArchiveReaderFactory.CreateReader(_archive, FrameTypes.Video,
                _receiverParams.ChannelId, _receiverParams.VideoLink, backForwardRepeat, _archiveType,
                _receiverParams.SearchType))
            using (var soundResult = ArchiveReaderFactory.CreateReader(_archive, FrameTypes.Sound,
                _receiverParams.ChannelId, _receiverParams.SoundLink, backForwardRepeat, _archiveType,
                _receiverParams.SearchType))
            {
                // Preloading needs the global option plus either forced I-frames from the database
                // or frame skipping above FastSpeed.
                var preLoadEnabled = PlaybackOptions.PreloadLinksEnabled &&
                                     (_receiverParams.ForceOnlyIfromDb ||
                                      (_receiverParams.CanSkipFrames &&
                                       _receiverParams.Speed > SpeedLimits.FastSpeed));

                // Only the first pass may preload; a repeat pass always uses the readers.
                if (!backForwardRepeat && preLoadEnabled)
                {
                    var loadFramesCount = 256;
                    if (_receiverParams.OneVideoFrameOnly)
                    {
                        // The filter search types need two links in single-frame mode because
                        // PreLoadLinks discards the first frame it loads; otherwise one link is
                        // enough.
                        loadFramesCount = _receiverParams.SearchType == SearchTypes.BeforeOrEqualFilter || _receiverParams.SearchType == SearchTypes.AfterOrEqualFilter ? 2 : 1;
                    }

                    PreLoadLinks(_archive.ArchiveSource, loadFramesCount);
                }
                else
                {
                    InitWorkers(_archive, videoResult, soundResult);
                    ReadFramesLoop(_archive, videoResult, soundResult);
                }
            }
        }
        catch (Exception ex)
        {
            ErrorReporter.LogError(ex, "dwegerfidfgkfgkdfdfl");
        }
    }

    /// <summary>
    /// Loads links from the VideoLink timestamp in playback direction, then loads frames with their
    /// dependencies one link at a time and enqueues the first frame of each. It returns on cancel,
    /// when no link yields frames, when the links run out, or after one enqueued frame in
    /// single-frame mode.
    /// </summary>
    private void PreLoadLinks(ArchiveAccess archive, int loadFramesCount = 256)
    {
        _preLoadedLinks = archive.GetReader().LoadFrameLinks(_receiverParams.ChannelId, _receiverParams.VideoLink.timestmp,
            _receiverParams.IsForward, loadFramesCount, FrameTypes.Video);

        var initFrames = true;
        // For the filter search types, the first successfully loaded frame is dropped, and the
        // next one is the first to be sent.
        bool firstSkipped = (_receiverParams.SearchType == SearchTypes.BeforeOrEqualFilter || _receiverParams.SearchType == SearchTypes.AfterOrEqualFilter);

        // A null or empty first load returns without enqueuing anything, not even a splitter.
        if (_preLoadedLinks != null && _preLoadedLinks.Count > 0)
        {
            while (!_canceled)
            {
                if (!_receiverParams.OneVideoFrameOnly)
                {
                    // Throttled when the queue holds over 512 items or at least four times
                    // _resultQueueSize video frames. While throttled it extends the link window if
                    // fewer than 70% remain (below 179.2 of 256), then loads one frame anyway;
                    // otherwise it sleeps 10 ms and checks again.
                    if (_resultQueue.Count > 2*256 ||
                        _resultQueue.PositiveConditionCount(
                            obj =>
                            {
                                var frame = obj as RawFrameWrapper;
                                if (frame != null && frame.IsVideoFrame())
                                {
                                    return true;
                                }
                                return false;
                            }) >= _resultQueueSize*4)
                    {
                        //остаток
                        var remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;
                        if (initFrames && (remained < (loadFramesCount*0.7)))
                        {
                            UtilizeLinksBufferWithTailData(archive, loadFramesCount);

                            remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;

                            // If extending did not lift the remainder over 70%, the archive gave
                            // no further links, so initFrames stops more tail requests until the
                            // links run out.
                            if (remained < (loadFramesCount*0.7))
                            {
                                initFrames = false;
                            }
                        }
                        else
                        {
                            Thread.Sleep(10);
                            continue;
                        }
                    }
                }

                RawFrameWrapper[] frames = null;
                FrameLink[] links = null;
                var loadedFramesCount = 0;
                var loadIterations = 0;
                int count;

                // Tries up to 30 consecutive links until one yields frames; each attempt advances
                // the read index, so links that yield nothing are skipped for good.
                while (loadedFramesCount <= 0
                       && loadIterations < 30)
                {
                    loadedFramesCount = archive.GetReader().LoadFramesWithDepends(
                        _preLoadedLinks[_preLoadedLinksReadIndex], 0, 1, true, null,
                        null, true, out count, out frames, out links);
                    _preLoadedLinksReadIndex++;
                    loadIterations++;

                    //остаток
                    var remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;
                    // Outside single-frame mode the window is also extended while loading once
                    // under 80% remains, for example below 204.8 of 256 links.
                    if (!_receiverParams.OneVideoFrameOnly && initFrames && (remained < (loadFramesCount*0.8)))
                    {
                        UtilizeLinksBufferWithTailData(archive, loadFramesCount);

                        remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;

                        if (remained < (loadFramesCount*0.8))
                        {
                            initFrames = false;
                        }
                    }

                    remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;
                    // When every link is consumed, one more tail request is forced even if
                    // initFrames was cleared; if it adds nothing, preloading ends. Single-frame
                    // mode skips this step.
                    if (!_receiverParams.OneVideoFrameOnly && remained <= 0)
                    {
                        initFrames = true;
                        UtilizeLinksBufferWithTailData(archive, loadFramesCount);

                        remained = _preLoadedLinks.Count - _preLoadedLinksReadIndex;
                        if (remained <= 0)
                        {
                            return;
                        }
                    }
                }

                // If the 30 attempts produce no frames, the else branch ends the pass.
                if (loadedFramesCount > 0 && frames != null
                    && frames.Length > 0)
                {
                    if (firstSkipped)
                    {
                        firstSkipped = false;
                    }
                    else
                    {
                        _resultQueue.Enqueue(frames[0]);
                        _resultQueue.Enqueue(links[0]);
                        // Only frames[0] and links[0] are sent; the true flag marks video, as in
                        // ReadFramesLoop where it comes from the frame type.
                        _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId, true));

                        if (_receiverParams.OneVideoFrameOnly)
                        {
                            return;
                        }
                    }
                }
                else
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Requests the next batch of links starting one second past the last link's timestamp, in
    /// playback direction, and appends them. Once the list exceeds three times the batch size (768
    /// for 256) and some links are consumed, it removes the consumed head and resets the index to
    /// 0. Requires a non-empty list.
    /// </summary>
    private void UtilizeLinksBufferWithTailData(ArchiveAccess archive, int loadFramesCount)
    {
        var tailFrameLinks = archive.GetReader().LoadFrameLinks(
            _receiverParams.ChannelId,
            _preLoadedLinks[_preLoadedLinks.Count - 1].timestmp.AddSeconds(_receiverParams.IsForward ? 1 : -1),
            _receiverParams.IsForward, loadFramesCount, FrameTypes.Video);
        if (tailFrameLinks != null)
        {
            _preLoadedLinks.AddRange(tailFrameLinks);
        }

        if (_preLoadedLinks.Count > loadFramesCount*3 && _preLoadedLinksReadIndex > 0)
        {
            _preLoadedLinks.RemoveRange(0, _preLoadedLinksReadIndex);
            _preLoadedLinksReadIndex = 0;
        }
    }

    /// <summary>
    /// Sets the first batch for both readers and marks each Downloading or Finished. Sound is read
    /// only at normal forward speed with a SoundLink and not in single-frame mode. The sound cursor
    /// is then skipped forward until its timestamp reaches the video timestamp.
    /// </summary>
    private void InitWorkers(ReaderSource archive, ArchiveFrameReader2 videoResult,
        ArchiveFrameReader2 soundResult)
    {
        videoResult.SetStatus(ArchiveReadFramesStatus.Initializing);
        var preLoadSound = _receiverParams.SoundLink != null &&
                           Math.Abs(_receiverParams.Speed - 1) < 0.01 &&
                           _receiverParams.IsForward && !_receiverParams.OneVideoFrameOnly;
        soundResult.SetStatus(preLoadSound
            ? ArchiveReadFramesStatus.Initializing
            : ArchiveReadFramesStatus.NotAllowed);

        var loadFramesCount = _resultQueueSize;
        if (_receiverParams.OneVideoFrameOnly)
        {
            // The extra frame for the filter search types with an inactive video reader matches
            // swapWorkers in ReadFramesLoop, which sends the first frame without a splitter.
            loadFramesCount = (_receiverParams.SearchType == SearchTypes.BeforeOrEqualFilter || _receiverParams.SearchType == SearchTypes.AfterOrEqualFilter) &&
                              !videoResult.GetIsActive()
                ? 2
                : 1;
        }

        videoResult.SetBatch(videoResult.ReadFrames(archive, _receiverParams.IsForward,
            _receiverParams.Speed, _receiverParams.CanSkipFrames, _receiverParams.ForceOnlyI, loadFramesCount));

        // With no first video batch, the video reader is finished; a final splitter, whose third
        // argument is true, is queued only if that reader is active.
        if (videoResult.GetBatch() == null)
        {
            videoResult.SetStatus(ArchiveReadFramesStatus.Finished);

            if (videoResult.GetIsActive())
            {
                _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId, true, true));
            }

            // Without video, a sound reader still initializing is finished as well, so neither
            // reader downloads.
            if (soundResult.GetStatus() == ArchiveReadFramesStatus.Initializing)
            {
                soundResult.SetStatus(ArchiveReadFramesStatus.Finished);

                if (soundResult.GetIsActive())
                {
                    _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId, false, true));
                }
            }
        }
        else
        {
            videoResult.SetStatus(ArchiveReadFramesStatus.Downloading);
        }

        if (soundResult.GetStatus() == ArchiveReadFramesStatus.Initializing)
        {
            soundResult.SetBatch(soundResult.ReadFrames(archive, _receiverParams.IsForward,
                _receiverParams.Speed, _receiverParams.CanSkipFrames, _receiverParams.ForceOnlyI, _resultQueueSize));

            if (soundResult.GetBatch() == null)
            {
                soundResult.SetStatus(ArchiveReadFramesStatus.Finished);

                if (soundResult.GetIsActive())
                {
                    _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId, false, true));
                }
            }
            else
            {
                soundResult.SetStatus(ArchiveReadFramesStatus.Downloading);
            }

            // Sound frames earlier than the current video frame are skipped and never enqueued; an
            // exhausted sound cursor is replaced by a new batch. After 200 steps, sound is
            // finished altogether.
            var iter = 0;
            while (soundResult.GetBatch() != null
                   && videoResult.GetBatch() != null
                   && soundResult.GetStatus() == ArchiveReadFramesStatus.Downloading
                   && !_canceled
                   && soundResult.GetBatch().CurrentTimeStamp < videoResult.GetBatch().CurrentTimeStamp
                   && iter < 200)
            {
                if (!soundResult.GetBatch().MoveNext())
                {
                    soundResult.SetBatch(soundResult.ReadFrames(archive, _receiverParams.IsForward,
                        _receiverParams.Speed, _receiverParams.CanSkipFrames, _receiverParams.ForceOnlyI, _resultQueueSize));

                    if (soundResult.GetBatch() == null)
                    {
                        break;
                    }
                }
                iter++;
            }

            // If the video batch was null, the loop did not run, and this check looks only at the
            // sound batch.
            if (soundResult.GetBatch() == null || iter >= 200)
            {
                soundResult.SetStatus(ArchiveReadFramesStatus.Finished);

                if (soundResult.GetIsActive())
                {
                    _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId, false, true));
                }
            }
        }
    }

    /// <summary>
    /// Each turn takes the reader whose current timestamp is earlier, with video winning ties while
    /// sound downloads, or video alone; it ends when neither is downloading. It enqueues from that
    /// reader's cursor and fetches its next batch once the cursor is done.
    /// </summary>
    private void ReadFramesLoop(ReaderSource archive, ArchiveFrameReader2 videoResult,
        ArchiveFrameReader2 soundResult)
    {
        // For the filter search types with an inactive video reader, the first unit is sent
        // without a splitter. In single-frame mode with two loaded frames, the second frame then
        // gets the splitter and the method returns.
        bool swapWorkers = !videoResult.GetIsActive() &&
                           (_receiverParams.SearchType == SearchTypes.BeforeOrEqualFilter ||
                            _receiverParams.SearchType == SearchTypes.AfterOrEqualFilter);

        // Later batches in single-frame mode are one frame each.
        var loadFramesCount = _receiverParams.OneVideoFrameOnly
            ? 1
            : _resultQueueSize;

        while (!_canceled)
        {
            ArchiveFrameReader2 statusWrapper;
            if (soundResult.GetStatus() == ArchiveReadFramesStatus.Downloading)
            {
                statusWrapper = videoResult.GetBatch().CurrentTimeStamp <=
                                soundResult.GetBatch().CurrentTimeStamp
                    ? videoResult
                    : soundResult;
            }
            else if (videoResult.GetStatus() == ArchiveReadFramesStatus.Downloading)
            {
                statusWrapper = videoResult;
            }
            else
            {
                break;
            }

            if (!_receiverParams.OneVideoFrameOnly)
            {
                // Pauses 10 ms while the queue holds over 512 items or at least _resultQueueSize
                // video frames; single-frame mode never pauses.
                if (
                    _resultQueue.Count > 2 * 256 ||
                    _resultQueue.PositiveConditionCount(
                        obj =>
                        {
                            var frame = obj as RawFrameWrapper;
                            if (frame != null && frame.IsVideoFrame())
                            {
                                return true;
                            }
                            return false;
                        }) >= _resultQueueSize)
                {
                    Thread.Sleep(10);
                    continue;
                }
            }

            var enumerator = statusWrapper.GetBatch();
            var transmit = false;
            // A frame with its dependencies goes out as one unit with a single splitter, and the
            // next batch is then requested. Otherwise one frame goes out per turn, each followed
            // by a splitter, and a new batch is requested only after the last frame.
            if (enumerator.IsSingleFrameWithDepends)
            {
                do
                {
                    _resultQueue.Enqueue(enumerator.CurrentFrame);
                    _resultQueue.Enqueue(enumerator.CurrentLink);
                } while (enumerator.MoveNext());

                if (swapWorkers)
                {
                    swapWorkers = false;
                }
                else
                {
                    _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId,
                        statusWrapper.GetFrameType() == FrameTypes.Video));
                    if (_receiverParams.OneVideoFrameOnly)
                    {
                        return;
                    }
                }
                transmit = true;
            }
            else
            {
                _resultQueue.Enqueue(enumerator.CurrentFrame);
                _resultQueue.Enqueue(enumerator.CurrentLink);

                if (swapWorkers)
                {
                    swapWorkers = false;
                }
                else
                {
                    _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId,
                        statusWrapper.GetFrameType() == FrameTypes.Video));
                    if (_receiverParams.OneVideoFrameOnly)
                    {
                        return;
                    }
                }

                if (!enumerator.MoveNext())
                {
                    transmit = true;
                }
            }

            if (transmit)
            {
                //переход на следующий видеокадр/группу кадров
                var iFrameLink = statusWrapper.ReadFrames(archive, _receiverParams.IsForward,
                    _receiverParams.Speed, _receiverParams.CanSkipFrames, _receiverParams.ForceOnlyI,
                    loadFramesCount);
                // No next batch finishes this reader; the final splitter depends on whether the
                // video reader is active, whichever reader finished.
                if (iFrameLink == null)
                {
                    statusWrapper.SetStatus(ArchiveReadFramesStatus.Finished);
                    if (videoResult.GetIsActive())
                    {
                        _resultQueue.Enqueue(new ServerTransferDataSplitter(_receiverParams.ChannelId,
                            statusWrapper.GetFrameType() == FrameTypes.Video, true));
                    }
                }
                else
                {
                    statusWrapper.SetBatch(iFrameLink);
                }
            }
        }
    }
}

/// <summary>
/// Cursor over parallel frame and link arrays that share one index starting at 0. Both arrays must
/// be non-empty, and links must be at least as long as frames.
/// </summary>
public class FrameCursor {
    private readonly Gardalor.RealTimeFrameProviding.RawFrameWrapper[] _frames;
    private readonly Gardalor.Archiving.FrameLink[] _links;
    private readonly bool _isSingleFrameWithDepends;
    private int _index;

    public FrameCursor(Gardalor.RealTimeFrameProviding.RawFrameWrapper[] frames, Gardalor.Archiving.FrameLink[] links, bool isSingleFrameWithDepends = false) {
        _frames = frames;
        _links = links;
        _isSingleFrameWithDepends = isSingleFrameWithDepends;
    }

    public DateTime CurrentTimeStamp {
        // In single-frame-with-dependencies mode the last frame's timestamp is used; with three
        // frames and index 0, that is frames[2].TimeStamp.
        get { return IsSingleFrameWithDepends ? _frames[_frames.Length - 1].TimeStamp : _frames[_index].TimeStamp; }
    }

    public bool MoveNext() {
        // The first element is already current, so with three frames MoveNext returns true, true,
        // then false, and the index stays at 2.
        if (_index < _frames.Length - 1) {
            _index++;
            return true;
        }
        return false;
    }

    public Gardalor.RealTimeFrameProviding.RawFrameWrapper CurrentFrame {
        get { return _frames[_index]; }
    }

    public Gardalor.Archiving.FrameLink CurrentLink {
        get { return _links[_index]; }
    }

    public bool IsSingleFrameWithDepends {
        get { return _isSingleFrameWithDepends; }
    }
}
