/*
 * Runs one background worker per drive, started from the constructor, which keeps picking one
 * write queue from the context's items with SelectNextArchive and writing up to RetryCount chunks
 * from it to archive files. Each chunk goes first to the first matching thinning layer and, if
 * that works, to the remaining layers as built entries. Writes to one file key are serialized by
 * locking that key's synchronizer. A status counted as terminal makes the code try to start a new
 * file and write once more. Stopping is a handshake: Contains sets workerStopped and waits on
 * stopSignal, the worker sets that signal and leaves its loop, and only then does IsFinished
 * become true.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor.NewArchive;
using Gardalor.Util;

/// <summary>
/// записывает кадры камеры в чанки-файлы.
/// </summary>
internal partial class ChunksWriter : IIndexedFlagSet
{
    /// <summary>
    /// Compared with attemptCounter, which counts chunk attempts made after a stop request, not
    /// milliseconds.
    /// </summary>
    private const int waitLimitMs = 2000;
    /// <summary>
    /// Volatile because Contains sets it on the caller's thread while the worker thread reads it.
    /// </summary>
    private volatile bool workerStopped;
    private int attemptCounter;
    private bool workerWasAlreadyStopped;

    private event Action WritingErrorOccurred;
    private event Action<Guid, Gardalor.NewArchive.MediaTypes, int> RecordCreated;

    public Guid DriveId
    {
        get { return chunkWriterContext.Id; }
    }

    public bool IsFinished
    {
        get
        {
            lock (syncWorkerWasAlreadyStopped)
            {
                return workerWasAlreadyStopped;
            }
        }
    }

    private void RaiseWritingErrorOccurred()
    {
        WritingErrorOccurred?.Invoke();
    }

    private void HandleRecordCreated(Guid deviceId, Gardalor.NewArchive.MediaTypes mediaType, int length)
    {
        RecordCreated?.Invoke(deviceId, mediaType, length);
    }
    /// <summary>
    /// Guards both the stop flag and every enumeration of the context's items, so GetCount, queue
    /// selection and IsFinished never overlap.
    /// </summary>
    private readonly object syncWorkerWasAlreadyStopped = new object();
    /// <summary>
    /// Set only by the worker on its stop path; Contains waits on it.
    /// </summary>
    private readonly ManualResetEvent stopSignal = new ManualResetEvent(false);
    /// <summary>
    /// Set by the worker on every pass that finds no queue to write; HasSlot resets it first, so
    /// only a pass after the reset counts.
    /// </summary>
    private readonly ManualResetEvent queueIsEmptySignal = new ManualResetEvent(false);
    private readonly EventContext chunkWriterContext;
    /// <summary>
    /// Bytes written since the last progress line; progressCalculator is the timer state passed by
    /// ref to RestartIfElapsed.
    /// </summary>
    private long totalBytesWritten;
    private int progressCalculator;
    private const int progressReportIntervalMs = 10000;

    public ChunksWriter(EventContext context)
    {
        if (context == null)
        {
            throw new ArgumentNullException("chunkWriterContext");
        }

        chunkWriterContext = context;

        // Subscriptions are made before the thread starts, so errors from the worker's first pass
        // already reach the filter callbacks.
        WritingErrorOccurred += context.Filter.clearCallback;
        RecordCreated += context.Filter.chunkCallback;
        ThreadWrapper.Run(WorkFunc, String.Format("ChunksWriter driveId = {0}", chunkWriterContext.Id));
    }

    /// <summary>
    /// Sums the queue lengths of all items under the shared lock; with no items the result is 0.
    /// </summary>
    public int GetCount()
    {
        lock (syncWorkerWasAlreadyStopped)
        {
            var result = 0;
            foreach (var id in chunkWriterContext.GetItems())
            {
                var pool = chunkWriterContext.Target.GetStatus(id);
                result += pool.WriteQueue.Count;
            }
            return result;
        }
    }

    // ждёт, пока очередь станет пустой
    public bool Contains(int timeMs)
    {
        // The flag is set before waiting so the worker can see the request and set stopSignal;
        // returns false if that does not happen within timeMs.
        workerStopped = true;
        // даёт сигнал worker'у.
        return stopSignal.WaitOne(timeMs);
    }

    // ждёт, пока отпишится сигнал о том, что очередь опустошилась в worker'е.
    public bool HasSlot(int timeMs)
    {
        queueIsEmptySignal.Reset();
        return queueIsEmptySignal.WaitOne(timeMs);
    }

    /// <summary>
    /// The loop ends only when the thread is canceled or WriteChunksFromQueue returns true, which
    /// happens only on its stop path. An exception counts as "not done", raises the error event and
    /// sleeps for one second before the next pass.
    /// </summary>
    private void WorkFunc(ThreadArgs threadArgs)
    {
        bool queueIsEmpty;
        do
        {
            try
            {
                var dbg = new ArchiveTimer(1500);
                dbg.RegisterPath("");

                queueIsEmpty = WriteChunksFromQueue();
                dbg.UnregisterPath("ChunksWriter.DoWork");
            }
            catch (Exception ex)
            {
                queueIsEmpty = false;
                RaiseWritingErrorOccurred();

                ArchiveLogs.ErrorLogger.LogException(ex, "Ошибка в записи кадров на диск");
                ThreadUtils.SleepSmart(1000);
            }
        } while (threadArgs.IsNotCanceled && !queueIsEmpty);

        // Set under the same lock that IsFinished reads, after the last write pass.
        lock (syncWorkerWasAlreadyStopped)
        {
            workerWasAlreadyStopped = true;
        }
    }

    private bool WriteChunksFromQueue()
    {
        var dbg = new ArchiveTimer(1500);
        dbg.RegisterPath("");

        // Folds every item's status through SelectNextArchive; it stays null when there are no
        // items or the helper selects none.
        WriteQueuePair maxPool = null;
        lock (syncWorkerWasAlreadyStopped)
        {
            foreach (var transmissionId in chunkWriterContext.GetItems())
            {
                var curPool = chunkWriterContext.Target.GetStatus(transmissionId);
                maxPool = ArchiveWriteHelpers.SelectNextArchive(maxPool, curPool);
            }
        }
        dbg.UnregisterPath("ChunksWriter.GetQueue");

        // Stop path: once a stop is requested, the worker ends when nothing is selected or when
        // more than 2000 chunk attempts have been made since the request. For example, queues that
        // keep filling still let the worker stop after attempt 2001.
        if (workerStopped && (maxPool == null || attemptCounter > waitLimitMs))
        {
            stopSignal.Set();
            return true;
        }
        // Idle path: signals an empty queue and sleeps 100 ms so polling does not spin.
        if (maxPool == null)
        {
            queueIsEmptySignal.Set();
            Thread.Sleep(100);
            return false;
        }

        dbg.RegisterPath("");

        // записывает кадры из очереди и выдает статус окончательной записи самой "старшей" трансмиссии.
        WriteChunksFromQueue(maxPool);

        dbg.UnregisterPath("ChunksWriter.WriteChunksFromQueue");
        return false;
    }

    // записывает кадры из очереди и выдает статус окончательной записи самой "старшей" трансмиссии.
    private void WriteChunksFromQueue(WriteQueuePair maxPool)
    {
        // The provider is removed before writing and re-added in finally under best, so it is put
        // back even when writing throws. If the throw comes before best is assigned, it is
        // re-added under the context's own Id.
        chunkWriterContext.Store.RemoveItem(chunkWriterContext.Id, maxPool.Provider);
        Guid best = chunkWriterContext.Id;
        // блокировка для гарантии того, что пока одна транзакция читает из буфера
        // другая не будет туда писать.
        try
        {
            best = WriteMaxTransmission(maxPool);
        }
        catch (Exception ex)
        {
            RaiseWritingErrorOccurred();

            ArchiveLogs.ErrorLogger.LogException(ex, "Ошибка при записи кадров камеры в архив.");
        }
        finally
        {
            chunkWriterContext.Store.AddItem(best, maxPool.Provider);
        }
    }

    /// <summary>
    /// Handles at most RetryCount chunks per call and stops early at an empty queue or at the first
    /// status other than Ok. It returns the Id carried by the last result.
    /// </summary>
    private Guid WriteMaxTransmission(WriteQueuePair pair)
    {
        var best = chunkWriterContext.Id;
        // только определенное количество кадров обрабатываются в единицу времени, чтобы
        // был плавный проход между переключением уровней
        for (var i = 0; i < chunkWriterContext.RetryCount; i++)
        {
            var dbg = new ArchiveTimer(1500);
            dbg.RegisterPath("");
            if (workerStopped)
            {
                // Only counts while a stop is pending; this is what the limit in
                // WriteChunksFromQueue checks.
                attemptCounter++;
            }
            MediaChunk front;

            if (!pair.WriteQueue.TryPeek(out front))
            {
                break;
            }

            var result = Find(front);

            best = result.Id;

            // The chunk is dequeued whatever the status, so a chunk that failed is dropped, not
            // retried.
            HandleResult(pair, result.Status);

            dbg.UnregisterPath("ChunksWriter.WriteOneChunk");
            if (result.Status != WriteStatus.Ok)
            {
                // Здесь, другие TransmissionId намерено не сравниваются с best.
                break;
            }
        }
        return best;
    }

    /// <summary>
    /// First throws when there are no candidates; the exception reaches the catch in
    /// WriteChunksFromQueue(maxPool). If the first layer fails, its status is returned with the
    /// context Id. The outcomes for the other layers never change the returned status, and each
    /// built entry is disposed after its write.
    /// </summary>
    private StatusWithId Find(MediaChunk front)
    {
        var chunks = ArchiveWriteHelpers.FindMatchingCandidates(chunkWriterContext.Timestamp, front, chunkWriterContext.Priority);
        var first = chunks.First();

        var msgCh = TryWriteChunk(front, first);

        if (msgCh.Status != WriteStatus.Ok)
        {
            return new StatusWithId(msgCh.Status, chunkWriterContext.Id);
        }
        var firstId = msgCh.Header.Id.DriveId;

        foreach (var x in chunks.Skip(1))
        {
            using (var transmisionChunk = ArchiveWriteHelpers.BuildWriteEntry(msgCh, front))
            {
                if (TryWriteChunk(transmisionChunk, x).Status == WriteStatus.Ok)
                {
                    firstId = msgCh.Header.Id.DriveId;
                }
            }
        }

        return new StatusWithId(msgCh.Status, firstId);
    }

    /// <summary>
    /// Builds the file key from the chunk description and layer. On a terminal status it tries to
    /// start a new file and writes once more, returning the second result.
    /// </summary>
    private WriteRecord TryWriteChunk(MediaChunk chunk, ThinningLayer layer)
    {
        var target = new FileKey(chunk.Description, layer.Layer);
        var result = TryWriteChunk(chunk, target);
        if (ArchiveWriteHelpers.IsTerminalStatus(result))
        {
            TryStartNewFile(new ChannelOwner(target, chunk.DataFromSql.TimeStamp));
            result = TryWriteChunk(chunk, target);
        }
        return result;
    }

    /// <summary>
    /// Successful chunks update byte statistics, raise RecordCreated and are submitted to Delivery.
    /// Every dequeued chunk is removed from RoutingKey and disposed.
    /// </summary>
    private void HandleResult(WriteQueuePair pair, WriteStatus res)
    {
        MediaChunk chunk;
        pair.WriteQueue.TryDequeue(out chunk);
        if (chunk != null)
        {
            if (res == WriteStatus.Ok)
            {
                totalBytesWritten += chunk.GetDataLength();
                if (TimeoutChecks.RestartIfElapsed(ref progressCalculator, progressReportIntervalMs))
                {
                    // Logs the byte count and the same count in MiB; for example, 5242880 bytes
                    // prints "wrstat 5242880 5".
                    ArchiveLogs.WorkLogger.LogInfo("wrstat " + totalBytesWritten + " " + (totalBytesWritten / 1024.0 / 1024));
                    totalBytesWritten = 0;
                }

                HandleRecordCreated(chunk.Description.UniqueMediaKey, chunk.Description.MediaType, chunk.GetDataLength());

                chunkWriterContext.Delivery.Submit(DriveId, chunk);
            }
            chunkWriterContext.RoutingKey.RemoveChunk(chunk);
        }
        chunk?.Dispose();
    }

    /// <summary>
    /// Only a null result from Convert is acted on, by raising the error event and logging; any
    /// other result is not used here.
    /// </summary>
    private void TryStartNewFile(ChannelOwner info)
    {
        var msg = chunkWriterContext.Metadata.Convert(info);
        if (msg == null)
        {
            RaiseWritingErrorOccurred();
            ArchiveLogs.ErrorLogger.LogError("Не смогли создать архивный файл.");
        }
    }

    private WriteRecord TryWriteChunk(MediaChunk chunk, FileKey target)
    {
        try
        {
            var video = chunk.DataFromSql;
            var dbg = new ArchiveTimer(1500);
            dbg.RegisterPath("");
            var synchronizer = chunkWriterContext.Category.GetSynchronizer(target);
            dbg.UnregisterPath("SyncHolder.GetSynchronizer");
            dbg.RegisterPath("");
            lock (synchronizer.SyncRoot)
            {
                dbg.UnregisterPath("Lock on writeSynchronizer.ObjLocker");
                if (synchronizer.IsWriting)
                {
                    return new WriteRecord(WriteStatus.NoRecord);
                }
                // A chunk with no dependencies starts a new sequence, so ReferenceCount goes up
                // and becomes the ChunkIndex of this and the following dependent chunks.
                if (video.DependenciesCount == 0)
                {
                    ++synchronizer.ReferenceCount;
                }
                // A dependent chunk is accepted only as the direct successor of the last success.
                // For example, after a chunk with DependenciesCount 2 is written (OwnerThreadId
                // 2), only a count of 3 passes.
                if (video.DependenciesCount > 0 && synchronizer.OwnerThreadId + 1 != video.DependenciesCount)
                {
                    return new WriteRecord(WriteStatus.Incomplete);
                }
                var fWr = new FileMediaChunkReadState(chunk) { ChunkIndex = synchronizer.ReferenceCount };
                dbg.RegisterPath("");
                var lastFile = chunkWriterContext.Source.GetFileByKey(target);
                dbg.UnregisterPath("Lock FilesCache.TryGetLastFile");
                bool noWritableFile;
                // Writing into the existing file needs both a cached last file still in
                // WritingAndReading status and an open FileWriter on the synchronizer.
                if (lastFile != null && ArchiveRecord.FromNative(lastFile.Pointer).Status == FileStatuses.WritingAndReading)
                {
                    noWritableFile = synchronizer.FileWriter == null;
                }
                else
                {
                    noWritableFile = true;
                }
                if (!noWritableFile)
                {
                    bool OLD = false;
                    WritingResult msg = default(WritingResult);
                    try
                    {
                        dbg.RegisterPath("");
                        msg = synchronizer.FileWriter.OpenRecord(fWr);
                        dbg.UnregisterPath("writerSynchronizer.FileWriter.WriteChunk");
                    }
                    catch (Exception ex)
                    {
                        OLD = true;
                        ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли дописать кадр в предыдущий файл.");
                    }

                    if (!OLD && msg.WritingStatuses == WritingStatuses.Success)
                    {
                        // Stores this chunk's DependenciesCount for the successor check above.
                        synchronizer.OwnerThreadId = video.DependenciesCount;

                        return new WriteRecord(WriteStatus.Ok, msg.Details);
                    }

                    // When the writer threw, dependent chunks report Incomplete and independent
                    // ones report Failed.
                    if (OLD)
                    {
                        if (video.DependenciesCount > 0)
                        {
                            return new WriteRecord(WriteStatus.Incomplete);
                        }
                        return new WriteRecord(WriteStatus.Failed);
                    }
                    // An abnormal time offset drops the cached file for the channel and disposes
                    // the writer. A dependent chunk then reports Incomplete, and an independent
                    // one falls through to NoRecord.
                    if (msg.WritingStatuses == WritingStatuses.AbnormalTimeOffset)
                    {
                        chunkWriterContext.Source.RemoveByChannel(target);

                        if (synchronizer.FileWriter != null)
                        {
                            synchronizer.FileWriter.Dispose();
                            synchronizer.FileWriter = null;
                        }
                        if (video.DependenciesCount > 0)
                        {
                            return new WriteRecord(WriteStatus.Incomplete);
                        }
                    }
                }

                // Also reached when there is no writable file, or when the write reported any
                // other status.
                return new WriteRecord(WriteStatus.NoRecord);
            }
        }
        catch (Exception ex)
        {
            // Any exception while writing, such as one from GetSynchronizer or GetFileByKey, is
            // logged and turned into NoRecord.
            ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли записать кадр.");
            return new WriteRecord(WriteStatus.NoRecord);
        }
    }
}

/// <summary>
/// Immutable pair of a flag and a position, both set only in the constructor.
/// </summary>
internal class FlaggedValue
{
    public readonly bool Enabled;
    public readonly long Position;
    public FlaggedValue(bool enabled, long position)
    {
        Enabled = enabled;
        Position = position;
    }
}
