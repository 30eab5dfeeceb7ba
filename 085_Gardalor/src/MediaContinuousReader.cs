/*
 * Serves archived media as a continuous stream of chunks with their dependencies, crossing archive
 * file boundaries as needed. The constructor positions a searcher at the requested time through
 * InternalInit and InternalTrySearchFile, walking to neighbouring files when a seek fails and,
 * when the found block needs dependencies, borrowing trailing chunks from earlier files. Read
 * returns that positioned chunk first and then pulls further frames through InternalReadOneFile.
 * When the current file ends, InternalReadOneFile moves to the next or previous file through the
 * file navigator. One lock object serializes construction, reads and disposal, and the current
 * searcher and reading result are released through ClearCurSearchFile, InternalReadOneFile and
 * Dispose.
 */
using Gardalor;
using Gardalor.NewArchive;
using CommonTools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ArchiveReaderProvider = IArchiveReaderFactory; // the archive file readers' factory under its built name
using ChunkBlock = RecordBatch; // a block read: its head chunk and the chunks it depends on

internal class MediaContinuousReader : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IArchiveReaderSource
{
    private readonly IMcLogger _Logger = LoggerFactory.GetLogger("ArchiveServerSelects");
    /// <summary>
    /// Searcher over the archive file being read; it is replaced when a search or read crosses into
    /// another file.
    /// </summary>
    private IArchiveSearcher _m_curReader;
    /// <summary>
    /// Result of the latest seek or read on _m_curReader; its Batches feed ReadyToRead and
    /// CollectChunksToKeep, and its reading status decides when InternalReadOneFile moves to
    /// another file.
    /// </summary>
    private IDataWriter _curReadingResult;
    /// <summary>
    /// Raised from Dispose, under the lock, before the searcher and reading result are released.
    /// </summary>
    public event Action<IArchiveReaderSource> Disposing;
    private readonly ArchiveReaderProvider _readerProvider;
    private readonly IFileNavigator _fileNavigator;
    /// <summary>
    /// Stream status reported by Read: ReadyToRead sets it from the chunk set, each
    /// InternalReadOneFile resets it to OK, and failed searches or file switches set Error.
    /// </summary>
    private MediaStreamStatuses _m_curState;
    /// <summary>
    /// Starts as an empty array so it is not null before the first search; after
    /// InternalReadOneFile it has exactly FramesCount slots, some of which may be null.
    /// </summary>
    private MediaChunkWithDependencies[] _m_ResultChunks = new MediaChunkWithDependencies[0];
    private readonly object _sync = new object();
    private bool _isDisposed;
    /// <summary>
    /// True until the first Read that gets past the initial checks; only that Read returns the
    /// constructor's positioned chunk as its first element.
    /// </summary>
    private bool _isFirstRead = true;
    /// <summary>
    /// Chunk handed out first by the initial Read, then passed by reference to CollectChunksToKeep
    /// on every later collection.
    /// </summary>
    private MediaChunkWithDependencies _firstChunk;
    /// <summary>
    /// Counts fast reads for the log throttle at the end of InternalReadOneFile.
    /// </summary>
    private int _readCountStatistic;

    /// <summary>
    /// The search runs here, so a failed search leaves the Error state instead of throwing; Read
    /// then returns an empty array with that status.
    /// </summary>
    public MediaContinuousReader(DateTime firstDate, SearchTypes searchType,
        ArchiveReaderProvider readerProvider,
        IFileNavigator fileNavigator)
    {
        lock (this._sync)
        {
            this._readerProvider = readerProvider;
            this._fileNavigator = fileNavigator;
            this.InternalInit(firstDate, searchType);
        }
    }

    public void Dispose()
    {
        lock (this._sync)
        {
            // Repeated calls do nothing; after the first call Read throws ObjectDisposedException.
            if (this._isDisposed)
                return;
            this.OnClosed();
            if (this._m_curReader != null)
                this._m_curReader.Dispose();
            if (this._curReadingResult != null)
                this._curReadingResult.Dispose();
            this._m_ResultChunks = null;
            this._isDisposed = true;
        }
    }

    public MediaChunkWithDependencies[] Read(ReadParams readParams, out MediaStreamStatuses status)
    {
        lock (this._sync)
        {
            if (this._isDisposed)
                throw new ObjectDisposedException("MediaContiniusReader");
            // Zero is allowed and yields an empty array.
            if (readParams.FramesCount < 0)
                throw new ArgumentOutOfRangeException(nameof(readParams));
            MediaChunkWithDependencies[] chunksInformation = new MediaChunkWithDependencies[readParams.FramesCount];
            int index = 0;
            // This separate ReadParams is lowered below, so the caller's ReadParams keeps its
            // original count.
            ReadParams readParams1 = new ReadParams()
            {
                OnlyIFrames = readParams.OnlyIFrames,
                FramesCount = readParams.FramesCount,
                ReadForvard = readParams.ReadForvard,
                SkipTime = readParams.SkipTime
            };
            // Example: FramesCount 5 places the positioned chunk at index 0, lowers the count to
            // 4, and InternalReadOneFile fills indices 1 to 4.
            if (this._isFirstRead && this._m_curState == MediaStreamStatuses.OK)
            {
                // A zero count returns before _isFirstRead is cleared, so the next Read still
                // delivers the positioned chunk.
                if (readParams.FramesCount == 0)
                {
                    status = this._m_curState;
                    return chunksInformation;
                }
                MediaChunkWithDependencies chunkWithDependencies;
                if (readParams.OnlyIFrames)
                {
                    // For I-frame-only reads, a chunk without dependencies is returned as is;
                    // otherwise its first dependency is returned alone with an empty dependency
                    // list.
                    if (this._m_ResultChunks[0].Chunk.Key.DataFromSql.DependenciesCount == 0)
                    {
                        chunkWithDependencies = this._m_ResultChunks[0];
                    }
                    else
                    {
                        MediaChunkWithDependencies chunkWithDependencies1 = new MediaChunkWithDependencies();
                        chunkWithDependencies1.Chunk = this._m_ResultChunks[0].Dependencies[0];
                        chunkWithDependencies1.Dependencies = new ChunkData[0];
                        MediaChunkWithDependencies chunkWithDependencies2 = chunkWithDependencies1;
                        // This one-frame backward I-frame read is done only for its effect on the
                        // reading state; its chunk is not used, but it replaces _m_ResultChunks
                        // and may set Error, in which case only the first chunk is returned below.
                        this.InternalReadOneFile(new ReadParams()
                        {
                            OnlyIFrames = true,
                            FramesCount = 1,
                            ReadForvard = false,
                            SkipTime = 0
                        });
                        chunkWithDependencies = chunkWithDependencies2;
                    }
                }
                else
                    chunkWithDependencies = this._m_ResultChunks[0];
                this._firstChunk = chunkWithDependencies;
                chunksInformation[index++] = chunkWithDependencies;
                --readParams1.FramesCount;
            }
            // Covers a failed constructor search on the first Read as well as a failed file
            // switch; whatever was collected is returned without reading more.
            if (this._m_curState == MediaStreamStatuses.Error)
            {
                status = this._m_curState;
                return ChunkHelpers.RemoveNullChunks(chunksInformation);
            }
            // Also cleared when the first-read branch was skipped because the state was neither OK
            // nor Error.
            this._isFirstRead = false;
            this.InternalReadOneFile(readParams1);
            // After InternalReadOneFile, _m_ResultChunks has exactly readParams1.FramesCount
            // slots, and added to index this never exceeds the output length.
            for (int frameIndex = 0; frameIndex < readParams1.FramesCount; ++frameIndex)
                chunksInformation[index++] = this._m_ResultChunks[frameIndex];
            status = this._m_curState;
            return ChunkHelpers.RemoveNullChunks(chunksInformation);
        }
    }

    private void OnClosed()
    {
        // The delegate is copied first, so a concurrent unsubscribe cannot null it between the
        // check and the call.
        Action<IArchiveReaderSource> disposing = this.Disposing;
        if (disposing == null)
            return;
        disposing(this);
    }

    /// <summary>
    /// When IsNoSearchType accepts the type, the search walks with isLow true and, if nothing is
    /// found, restarts from a fresh reader moved once by SwitchReader(false) and walks with isLow
    /// false. Other types walk one way, with isLow true only for Backward and
    /// BackwardFromEverywhere. Every failure ends in SetErrorState.
    /// </summary>
    private void InternalInit(DateTime firstDate, SearchTypes searchType)
    {
        this._m_curReader = null;
        this._curReadingResult = null;
        IArchiveSearcher archiveReader = this._readerProvider.TryCreateReader(firstDate, searchType);
        if (archiveReader == null)
        {
            this.SetErrorState();
        }
        else
        {
            if (ArchiveInfoUtils.IsNoSearchType(searchType))
            {
                if (this.InternalTrySearchFile(firstDate, searchType, archiveReader, true))
                    return;
                IArchiveSearcher reader = this._readerProvider.TryCreateReader(firstDate, searchType);
                if (reader == null)
                {
                    this.SetErrorState();
                }
                else
                {
                    reader = ChunkHelpers.SwitchReader(false, reader, this._readerProvider);
                    if (reader == null)
                    {
                        this.SetErrorState();
                    }
                    else
                    {
                        if (this.InternalTrySearchFile(firstDate, searchType, reader, false))
                            return;
                        this.SetErrorState();
                    }
                }
            }
            else if (this.InternalTrySearchFile(firstDate, searchType, archiveReader, searchType == SearchTypes.Backward || searchType == SearchTypes.BackwardFromEverywhere))
            {
            }
            else
                this.SetErrorState();
        }
    }

    /// <summary>
    /// Tries the given reader, then each reader SwitchReader yields in the isLow direction, until a
    /// seek succeeds; it returns false once SwitchReader returns null. Each attempt first releases
    /// the previous searcher and result.
    /// </summary>
    private bool InternalTrySearchFile(
        DateTime firstDate,
        SearchTypes searchType,
        IArchiveSearcher reader,
        bool isLow)
    {
        while (true)
        {
            this.ClearCurSearchFile();
            this._m_curReader = reader;
            this._curReadingResult = this._m_curReader.SeekRecord(firstDate, searchType, true);
            if (this._curReadingResult.ReadingStatus == FileReadingStatuses.Success)
            {
                this.ReadyToRead();
                return true;
            }
            // The found block needs chunks it depends on. Those chunks are borrowed from earlier
            // files first; failing that, the file is sought again from its start and its first
            // block is completed by FillBlock.
            if (this._curReadingResult.ReadingStatus == FileReadingStatuses.NeedDependens)
            {
                if (this.InternalTryReadLastDependencies())
                {
                    this.ReadyToRead();
                    return true;
                }
                if (this._curReadingResult != null)
                    this._curReadingResult.Dispose();
                this._curReadingResult = this._m_curReader.SeekRecord(firstDate, SearchTypes.FromStartFile, false);
                if (this._curReadingResult.ReadingStatus == FileReadingStatuses.Success)
                {
                    ClusterChainReader.FillBlock(ref this._curReadingResult.Batches[0]);
                    this.ReadyToRead();
                    return true;
                }
            }
            reader = ChunkHelpers.SwitchReader(isLow, this._m_curReader, this._readerProvider);
            if (reader == null)
                return false;
        }
    }

    /// <summary>
    /// Fills the first block's empty leading slots with the tails of preceding files, newest file
    /// first and from the end of the gap toward index 0. Returns true once no slot is empty, and
    /// false when a tail does not match or no earlier file exists.
    /// </summary>
    private bool InternalTryReadLastDependencies()
    {
        ChunkBlock firstBlock = this._curReadingResult.Batches[0];
        int emptySlots = firstBlock.SlotCount - firstBlock.FilledCount;
        IArchiveSearcher reader = this._readerProvider.TryCreatePrevReader(this._m_curReader.CurrentFile);
        while (true)
        {
            if (emptySlots == 0)
            {
                if (reader != null)
                    reader.Dispose();
                return true;
            }
            if (reader == null)
                break;
            IArchiveSearcher curReader = reader;
            // Seeks the end of the earlier file at its recorded volume time to obtain its last
            // block.
            ChunkTimeKey lastTimeStamp = reader.CurrentFile.Record.GetVersion().Volume;
            IDataWriter read = curReader.SeekRecord(lastTimeStamp.Time, SearchTypes.End, true);
            bool filled = false;
            try
            {
                ChunkBlock previous = read.Batches[0];
                // When the two blocks' heads differ, the first block must be the last of its chain
                // and must already hold a chunk with the earlier head's timestamp; otherwise the
                // dependencies cannot be joined.
                if (previous.Head.Record.Timestamp != firstBlock.Head.Record.Timestamp)
                {
                    if (!ClusterChainReader.IsChunkLast(firstBlock))
                        return false;
                    if (!Enumerable.Any<RecordSnapshot>((IEnumerable<RecordSnapshot>)firstBlock.items, (Func<RecordSnapshot, bool>)(chunk => chunk != null && chunk.Record.Timestamp == previous.Head.Record.Timestamp)))
                        return false;
                }
                // An earlier block larger than the remaining gap is tolerated only for a last
                // chunk with exactly four null items, and only after the item array is widened.
                if (emptySlots < previous.SlotCount)
                {
                    if (!ClusterChainReader.IsChunkLast(firstBlock))
                        return false;
                    int emptyCount = Enumerable.Count<RecordSnapshot>((IEnumerable<RecordSnapshot>)firstBlock.items, (Func<RecordSnapshot, bool>)(chunk => chunk == null));
                    if (emptyCount != 4)
                        return false;
                    List<RecordSnapshot> loadedItems = Enumerable.ToList<RecordSnapshot>(Enumerable.Where<RecordSnapshot>((IEnumerable<RecordSnapshot>)firstBlock.items, (Func<RecordSnapshot, bool>)(chunk => chunk != null)));
                    // If the head has size zero and every item is null, or any loaded item has
                    // size zero, the items become previous.SlotCount nulls followed by the loaded
                    // items, and emptySlots is recomputed from the block's counts.
                    if (firstBlock.Head.Record.Size == 0 && firstBlock.items.Length == emptyCount || Enumerable.Any<RecordSnapshot>((IEnumerable<RecordSnapshot>)firstBlock.items, (Func<RecordSnapshot, bool>)(ch =>
                   {
                       if (ch != null)
                           return ch.Record.Size == 0;
                       return false;
                   })))
                    {
                        List<RecordSnapshot> recordSnapshotList = Enumerable.ToList<RecordSnapshot>((IEnumerable<RecordSnapshot>)new RecordSnapshot[previous.SlotCount]);
                        recordSnapshotList.AddRange((IEnumerable<RecordSnapshot>)loadedItems);
                        firstBlock.items = recordSnapshotList.ToArray();
                        emptySlots = firstBlock.SlotCount - firstBlock.FilledCount;
                    }
                    if (emptySlots < previous.SlotCount)
                        return false;
                }
                // Copies the earlier block backwards: its head fills the last empty slot, then
                // FilledCount - 1 items are taken from ItemCount - 1 downward. Example: emptySlots
                // 5, FilledCount 3 and ItemCount 3 put the head in slot 4 and items 2 and 1 in
                // slots 3 and 2, leaving emptySlots at 2.
                firstBlock.items[--emptySlots] = previous.Head;
                int index2 = previous.ItemCount - 1;
                for (int index3 = previous.FilledCount - 1; index3 > 0; --index3)
                    firstBlock.items[--emptySlots] = previous.items[index2--];
                filled = true;
            }
            finally
            {
                // The seek result is released on every path, including the early returns inside
                // the try.
                if (read != null)
                    read.Dispose();
                // A reader left by an early return is released here; otherwise SwitchReader
                // releases it.
                if (!filled)
                    reader.Dispose();
            }
            // Walk one more file backwards and keep filling until emptySlots reaches zero or no earlier
            // file exists.
            reader = ChunkHelpers.SwitchReader(false, reader, this._readerProvider);
        }
        // Reached only when no earlier file remains while slots are still empty.
        return false;
    }

    private void ReadyToRead()
    {
        // The chunk set's chunks are what the first Read hands out, and its status becomes the
        // stream status.
        ChunkSet chunkSet = ChunkHelpers.CreateChunkSet(this._curReadingResult.Batches);
        this._m_curState = chunkSet.Status;
        this._m_ResultChunks = chunkSet.Chunks;
    }

    private void SetErrorState() => this._m_curState = MediaStreamStatuses.Error;

    /// <summary>
    /// Collects into a fresh array of FramesCount slots, switching files whenever the current
    /// result reports end of file or an error. The loop ends only through CollectChunksToKeep
    /// advancing index by reference. A failed switch sets Error and returns the slots filled so
    /// far, skipping the timing log.
    /// </summary>
    private void InternalReadOneFile(ReadParams readParams)
    {
        long tickCount = (long)Environment.TickCount;
        this._m_ResultChunks = new MediaChunkWithDependencies[readParams.FramesCount];
        this._m_curState = MediaStreamStatuses.OK;
        int index = 0;
        while (index < readParams.FramesCount)
        {
            if (ChunkHelpers.IsEndOfFileOrError(this._curReadingResult))
            {
                // TryGetPreviousFile follows the read direction; the current searcher is released
                // whatever it returns.
                FileAccessEvent previousFile = this.TryGetPreviousFile(this._m_curReader.CurrentFile, readParams, this._m_ResultChunks, index);
                this._m_curReader.Dispose();
                if (previousFile == null)
                {
                    this._m_curState = MediaStreamStatuses.Error;
                    return;
                }
                this._m_curReader = this._readerProvider.TryCreateReader(previousFile);
                if (this._m_curReader == null)
                {
                    this._m_curState = MediaStreamStatuses.Error;
                    return;
                }
                this._curReadingResult.Dispose();
                this._curReadingResult = ChunkHelpers.ReadFileStatus(readParams, this._m_curReader);
                if (ChunkHelpers.IsPendingOrNeedsDependencies(this._curReadingResult))
                    ChunkHelpers.CollectChunksToKeep(ref this._firstChunk, this._m_ResultChunks, this._curReadingResult.Batches, readParams, ref index);
            }
            else
            {
                // Requests only the frames still missing; for example, FramesCount 10 with 6
                // collected asks for 4.
                int FramesCount = readParams.FramesCount - index;
                ReadParams readParams1 = new ReadParams()
                {
                    OnlyIFrames = readParams.OnlyIFrames,
                    FramesCount = FramesCount,
                    ReadForvard = readParams.ReadForvard,
                    SkipTime = readParams.SkipTime
                };
                this._curReadingResult.WriteRecord(readParams1);
                ChunkHelpers.CollectChunksToKeep(ref this._firstChunk, this._m_ResultChunks, this._curReadingResult.Batches, readParams, ref index);
            }
        }
        double elapsedSeconds = (double)(Environment.TickCount - tickCount) / 1000.0;
        // The counter advances only on reads under 0.3 seconds, so fast reads are logged on the
        // 1st, 1001st, 2001st and so on, while slower reads are always logged.
        if (elapsedSeconds < 0.3 && this._readCountStatistic++ % 1000 != 0)
            return;
        string message = string.Format("Readed {0} frames by {1:0.000} seconds.\n", (object)readParams.FramesCount, (object)elapsedSeconds) + string.Format("Params: Only I-frames = {0}, read forward = {1}, ", (object)readParams.OnlyIFrames, (object)readParams.ReadForvard) + string.Format("skip time between independent = {0} milliseconds", (object)readParams.SkipTime);
        this._Logger.LogDebug(message);
    }

    /// <summary>
    /// Returns the next file when reading forward and the previous file otherwise. A file is
    /// skipped when both its creation and volume times lie within SkipTime milliseconds of the last
    /// collected chunk, and the search then continues from that file. Example: with SkipTime 1000,
    /// a file whose times are 300 and 800 ms from that chunk is skipped. With nothing collected
    /// yet, or with SkipTime 0, the first file found is used.
    /// </summary>
    private FileAccessEvent TryGetPreviousFile(
      FileAccessEvent readFile,
      ReadParams readParams,
      MediaChunkWithDependencies[] resultChunks,
      int index)
    {
        while (true)
        {
            FileAccessEvent nextFile = readParams.ReadForvard ? this._fileNavigator.TryFindNextFile(readFile) : this._fileNavigator.TryFindPrevFile(readFile);
            if (nextFile == null)
                return null;
            bool useFile = true;
            if (index > 0)
            {
                DateTime dateTime = resultChunks[index - 1].Chunk.Key.DataFromSql.TimeStamp;
                double totalMilliseconds1 = Math.Abs(dateTime.Subtract(nextFile.Record.GetVersion().Created.Time).TotalMilliseconds);
                double totalMilliseconds2 = Math.Abs(dateTime.Subtract(nextFile.Record.GetVersion().Volume.Time).TotalMilliseconds);
                if (Math.Max(totalMilliseconds1, totalMilliseconds2) < (double)readParams.SkipTime)
                    useFile = false;
            }
            if (useFile)
                return nextFile;
            readFile = nextFile;
        }
    }

    private void ClearCurSearchFile()
    {
        // Both fields are checked for null and set to null, so a second call does nothing.
        if (this._curReadingResult != null)
        {
            this._curReadingResult.Dispose();
            this._curReadingResult = null;
        }
        if (this._m_curReader == null)
            return;
        this._m_curReader.Dispose();
        this._m_curReader = null;
    }
}
