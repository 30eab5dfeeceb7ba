/*
 * Reads archived media. ChunkHelpers filters record batches into chunks and packages them as chunk
 * sets, and moves a reader to a neighbouring archive file. MediaReaderBase hands out
 * MediaContinuousReader streams, passing itself as each one's reader factory and file navigator,
 * keeps them in a list under _syncRoot, and builds the recorded fragments for a time span.
 * ArchiveMediaReader supplies the file lookup and reader creation by delegating to an archive
 * source and its drive. Streams leave the list through their Disposing event, and Dispose disposes
 * every listed stream and then marks the base disposed, after which Description, CreateStream,
 * FindFragments and OnStreamCompleted throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gardalor.NewArchive;
using Common.Logging;
using ChunkEntry = RecordBatch; // a block read: its head chunk and the chunks it depends on
using ChunkReadOptions = ReadParams; // what a read asks for, under its built name
using IReaderFactory = IArchiveReaderFactory; // the archive file readers' factory under its built name
using MediaDescription = ArchiveMediaDescriptionKey; // a stream's layer key under its built name

using Object = System.Object;
using String = System.String;

/// <summary>
/// Stateless helpers that turn record batches into MediaChunkWithDependencies objects and step
/// readers across files; every method works only on its arguments.
/// </summary>
internal class ChunkHelpers
{
    /// <summary>
    /// True when the writer's status is Success or NeedDependens, and false for every other status.
    /// </summary>
    public static bool IsPendingOrNeedsDependencies(IDataWriter writer)
    {
        return writer.ReadingStatus == FileReadingStatuses.Success || writer.ReadingStatus == FileReadingStatuses.NeedDependens;
    }

    /// <summary>
    /// True when the writer has reached the end of its file or hit a read error, the two statuses
    /// after which reading this file goes no further.
    /// </summary>
    public static bool IsEndOfFileOrError(IDataWriter writer)
    {
        return writer.ReadingStatus == FileReadingStatuses.ReachEndOfFile || writer.ReadingStatus == FileReadingStatuses.ReadErrorOccured;
    }

    /// <summary>
    /// Appends accepted chunks to result starting at index count and advances count for each one,
    /// so result must have room for every entry. lastKept is passed by ref so the dependency and
    /// skip-time checks carry on across consecutive batches.
    /// </summary>
    public static void CollectChunksToKeep(ref MediaChunkWithDependencies lastKept, MediaChunkWithDependencies[] result, ChunkEntry[] entries, ChunkReadOptions options, ref int count)
    {
        foreach (var chunk in ToChunksWithDependencies(entries))
        {
            if (ShouldKeepChunk(lastKept, chunk, options))
            {
                result[count++] = chunk;
                lastKept = chunk;
            }
        }
    }

    /// <summary>
    /// Decides whether a candidate chunk passes the read options, compared with the last chunk that
    /// was kept.
    /// </summary>
    private static bool ShouldKeepChunk(MediaChunkWithDependencies previous, MediaChunkWithDependencies candidate, ChunkReadOptions options)
    {
        if ((object)candidate == null)
        {
            return false;
        }

        // When only I-frames are requested, any chunk with dependencies is rejected, even if
        // nothing has been kept yet.
        if (candidate.Chunk.Key.DataFromSql.DependenciesCount > 0 && options.OnlyIFrames)
        {
            return false;
        }

        // The first non-null candidate after these checks is always kept, so there is a starting
        // point for the later comparisons.
        if ((object)previous == null)
        {
            return true;
        }

        // A dependent chunk must be exactly one step past the previous one: previous 2 and
        // candidate 3 passes, candidate 5 is rejected. A chunk with zero dependencies skips this
        // check.
        if (candidate.Chunk.Key.DataFromSql.DependenciesCount > 0 && candidate.Chunk.Key.DataFromSql.DependenciesCount != previous.Chunk.Key.DataFromSql.DependenciesCount + 1)
        {
            return false;
        }

        // Math.Abs makes the gap independent of read direction. With previous at 10.000 s,
        // candidate at 10.250 s and SkipTime 200, the gap is 0.25 * 1000 = 250 ms, so the
        // candidate is kept.
        return Math.Abs(previous.Chunk.Key.DataFromSql.TimeStamp.Subtract(candidate.Chunk.Key.DataFromSql.TimeStamp).TotalSeconds) * 1000 >= options.SkipTime;
    }

    /// <summary>
    /// Converts each batch's head and dependent items into one chunk. A null entry leaves a null
    /// slot at the same index, which ShouldKeepChunk then rejects.
    /// </summary>
    private static IEnumerable<MediaChunkWithDependencies> ToChunksWithDependencies(ChunkEntry[] entries)
    {
        var chunks = new MediaChunkWithDependencies[entries.Length];
        for (var index = 0; index < entries.Length; index++)
        {
            if (entries[index] != null)
            {
                chunks[index] = new MediaChunkWithDependencies
                {
                    Chunk = RecordSnapshot.ToData(entries[index].Head),

                    Dependencies = RecordSnapshot.ToDataArray(entries[index].items),
                };
            }
        }

        return chunks;
    }


    /// <summary>
    /// Builds a set with status OK that holds one chunk per entry, keeping null slots for null
    /// entries so indices still match the input; RemoveNullChunks can compact them later.
    /// </summary>
    public static ChunkSet CreateChunkSet(ChunkEntry[] entries)
    {
        var chunkSet = new ChunkSet
        {
            Status = MediaStreamStatuses.OK,

            Chunks = new MediaChunkWithDependencies[entries.Length],
        };
        for (var index = 0; index < entries.Length; index++)
        {
            if (entries[index] != null)
            {
                chunkSet.Chunks[index] = new MediaChunkWithDependencies
                {
                    Chunk = RecordSnapshot.ToData(entries[index].Head),

                    Dependencies = RecordSnapshot.ToDataArray(entries[index].items),
                };
            }
        }

        return chunkSet;
    }


    /// <summary>
    /// Seeks the current file from its version's Created time when reading forward and from its
    /// Volume time otherwise, always with SearchTypes.ExactForward.
    /// </summary>
    public static IDataWriter ReadFileStatus(ChunkReadOptions options, IArchiveSearcher reader)
    {
        return reader.SeekRecord(options.ReadForvard ? reader.CurrentFile.Record.GetVersion().Created.Time : reader.CurrentFile.Record.GetVersion().Volume.Time, SearchTypes.ExactForward, false);
    }

    /// <summary>
    /// Creates the reader for the next or previous file before disposing the old one, because the
    /// new reader is found from the old reader's CurrentFile. The result is null when there is no
    /// such file.
    /// </summary>
    public static IArchiveSearcher SwitchReader(bool forward, IArchiveSearcher reader, IReaderFactory factory)
    {
        var previous = reader;
        reader = forward ? factory.TryCreateNextReader(reader.CurrentFile) : factory.TryCreatePrevReader(reader.CurrentFile);
        // This empty using block exists only to dispose the previous reader once the switch is
        // done.
        using (previous)
        {
        }

        return reader;
    }

    /// <summary>
    /// Returns a new array with the null slots left by the conversion removed, keeping the order of
    /// the rest.
    /// </summary>
    public static MediaChunkWithDependencies[] RemoveNullChunks(MediaChunkWithDependencies[] chunks)
    {
        return chunks.Where(item => item != null).ToArray();
    }
}

/// <summary>
/// MediaReaderBase over an archive source, where every lookup goes to the source's drive for this
/// reader's Description.
/// </summary>
internal class ArchiveMediaReader : MediaReaderBase
{
    readonly IArchiveSource _source;

    public ArchiveMediaReader(MediaDescription description, IArchiveSource source, Boolean debugMode = false) :
        base(description, source.LinkTable, debugMode)
    {
        _source = source;
    }

    public override IArchiveSearcher TryCreateReader(DateTime dateTime, SearchTypes searchType)
    {
        // Проверяем кол-во попыток и время обработки
        var file = FindFile(dateTime, searchType);
        var startTicks = Environment.TickCount;
        var attempts = 0;
        // The loop goes on while either under 60000 ms have passed or fewer than 3 attempts have
        // been made. At least three files are tried even if each one is slow, and more are tried
        // while time remains. It stops at once when no file is left.
        while (Environment.TickCount - startTicks < 60000 || attempts < 3)
        {
            attempts++;
            if (file == null)
            {
                return null;
            }

            var reader = TryCreateReader(file);
            if (reader != null)
            {
                return reader;
            }

            // When a reader cannot be opened for this file, the next file in order is tried.
            file = TryFindNextFile(file);
        }

        return null;

    }


    /// <summary>
    /// Returns null without creating a reader when the drive has no following file.
    /// </summary>
    public override IArchiveSearcher TryCreateNextReader(FileAccessEvent file)
    {
        var next = TryFindNextFile(file);
        if (next == null)
        {
            return null;
        }

        return TryCreateReader(next);
    }


    public override IArchiveSearcher TryCreatePrevReader(FileAccessEvent file)
    {
        var previous = TryFindPrevFile(file);
        if (previous == null)
        {
            return null;
        }

        return TryCreateReader(previous);
    }


    /// <summary>
    /// The searchType decides how the drive matches files against searchTimeUtc. CreateStream and
    /// FindFragments reach the drive through this method.
    /// </summary>
    protected override FileAccessEvent FindFile(DateTime searchTimeUtc, SearchTypes searchType)
    {
        return _source.Drive.FindFile(Description, searchTimeUtc, searchType);
    }


    public override FileAccessEvent TryFindNextFile(FileAccessEvent file)
    {
        return _source.Drive.GetNextFile(file);
    }


    public override FileAccessEvent TryFindPrevFile(FileAccessEvent file)
    {
        return _source.Drive.GetPreviousFile(file);
    }


    /// <summary>
    /// May return null. FindFragments treats null as a file with no ranges, and TryCreateReader by
    /// time moves on to the next file.
    /// </summary>
    public override IArchiveSearcher TryCreateReader(FileAccessEvent file)
    {
        return _source.CreateFileReader(file);
    }


    public override List<RecordFragment> FindFragmentsRude(DateTime queryTimeUtc)
    {
        return _source.Drive.GetRecordFragments(Description, queryTimeUtc);
    }


    public override List<Gardalor.Archiving.ArchiveDateTimeInterval> FindArchiveDateTimeIntervals(DateTime fromTimeUtc, DateTime toTimeUtc)
    {
        return _source.Drive.GetTimeIntervals(Description, fromTimeUtc, toTimeUtc);
    }
}


/// <summary>
/// Owns the streams made from one media description, guarding the stream list and the disposed flag
/// with _syncRoot. Subclasses supply file lookup and reader creation.
/// </summary>
internal abstract class MediaReaderBase : IDisposable, IMediaReader<MediaDescription>, IFileNavigator, IReaderFactory
{
    const int FileSearchTimeout = 60000; // Таймаут поиска файла

    readonly MediaDescription _description;
    readonly ILinkTable _linkTable;
    readonly Boolean _debugMode;
    /// <summary>
    /// Checked under _syncRoot by the public methods; it is set only at the end of Dispose.
    /// </summary>
    protected Boolean _isDisposed;

    protected MediaReaderBase(MediaDescription description, ILinkTable linkTable, Boolean debugMode)
    {
        _description = description;
        _debugMode = debugMode;
        _linkTable = linkTable;
    }


    // Нужно для защиты от многопоточности
    protected readonly Object _syncRoot = new Object();

    // List of created streams
    List<IArchiveReaderSource> _streams = new List<IArchiveReaderSource>();

    #region Реализация необходимых сущностей

    public abstract IArchiveSearcher TryCreateReader(DateTime dateTime, SearchTypes searchType);

    public abstract IArchiveSearcher TryCreateNextReader(FileAccessEvent file);

    public abstract IArchiveSearcher TryCreatePrevReader(FileAccessEvent file);

    protected abstract FileAccessEvent FindFile(DateTime searchTimeUtc, SearchTypes searchType);

    public abstract FileAccessEvent TryFindNextFile(FileAccessEvent file);

    public abstract FileAccessEvent TryFindPrevFile(FileAccessEvent file);

    public abstract IArchiveSearcher TryCreateReader(FileAccessEvent file);

    public abstract List<RecordFragment> FindFragmentsRude(DateTime queryTimeUtc);

    public abstract List<Gardalor.Archiving.ArchiveDateTimeInterval> FindArchiveDateTimeIntervals(DateTime fromTimeUtc, DateTime toTimeUtc);

    #endregion

    #region Surrogate methods

    /// <summary>
    /// Throws once disposed. FindFragments reads it inside the lock to pick the fragment type.
    /// </summary>
    public MediaDescription Description
    {
        get
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MediaReaderBase");
            }

            return _description;
        }
    }

    /// <summary>
    /// Adds each new stream to _streams and subscribes OnStreamCompleted to its Disposing event, so
    /// disposing the stream removes it from the list.
    /// </summary>
    public MediaStream CreateStream(DateTime searchTimeUtc, SearchTypes searchType)
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MediaReaderBase");
            }

            IPathRegistry timer = new ExecutionTimeLogger(ArchiveLogs.DebugLogger, _debugMode);
            timer.RegisterPath("Начало ицициализации чтения");

            IReaderFactory factory = this;
            IFileNavigator navigator = this;
            var stream = new MediaContinuousReader(searchTimeUtc, searchType, factory, navigator);
            stream.Disposing += OnStreamCompleted;

            _streams.Add(stream);

            timer.UnregisterPath("Конец инициализации чтения.");

            return stream;
        }
    }


    /// <summary>
    /// Walks files forward from the first one at or after fromTimeUtc, clips their recorded ranges
    /// to the query, and merges them into fragments.
    /// </summary>
    public List<RecordFragment> FindFragments(DateTime fromTimeUtc, DateTime toTimeUtc)
    {
       
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MediaReaderBase");
            }

            var fragmentType = FragmentTypeMapper.ToFragmentType(Description);
            IPathRegistry timer =new ExecutionTimeLogger(ArchiveLogs.DebugLogger, _debugMode);
            timer.RegisterPath(String.Format("Start reading fragments from {0}, to {1} - UTC time", fromTimeUtc, toTimeUtc));
            var fragments = new List<RecordFragment>();

            // The walk stops when a file was created after toTimeUtc, after 60000 ms, when a
            // FileId repeats, or once 100000 fragments exist. The log line reports which of these
            // happened.
            var file = FindFile(fromTimeUtc, SearchTypes.ExactFuture);
            var cycleDetected = false;
            var filesLooked = 0;
            var stopwatch = new System.Diagnostics.Stopwatch();
            const int searchTimeoutMs = 60000;
            // Виделенные файлы.
            var seenFiles = new HashSet<Guid>();
            var timedOut = false;


            stopwatch.Start();
            while (file != null && fragments.Count < 100000)
            {
                filesLooked += 1;
                if (file.Record.GetVersion().Created.Time > toTimeUtc)
                {
                    break;
                }

                if (stopwatch.ElapsedMilliseconds > searchTimeoutMs)
                {
                    timedOut = true;
                    break;
                }

                var fileId = file.Record.GetVersion().FileId;

                // A FileId seen twice means the next-file chain has looped, so the walk stops
                // instead of repeating forever.
                if (seenFiles.Contains(fileId))
                {
                    cycleDetected = true;
                    break;
                }

                seenFiles.Add(fileId);

                var links = _linkTable.GetLinks(file.Pointer);
                var ranges = links != null ? links.Folders : null;

                // With no cached links, the ranges come from opening the file itself. A null
                // reader gives an empty array, and the using block disposes the reader after its
                // links are read.
                if (links == null)
                {
                    using (var reader = TryCreateReader(file))
                    {
                        ranges = reader != null ? reader.GetFileLinks().Folders : new DateRange[0];
                    }
                }

                foreach (var range in ranges)
                {
                    if (range.End >= fromTimeUtc && range.Start <= toTimeUtc)
                    {
                        // A range that overlaps the query is clipped to it: query 10:00–11:00 with
                        // range 09:50–10:20 gives the fragment 10:00–10:20.
                        var fragmentStart = fromTimeUtc > range.Start ? fromTimeUtc : range.Start;
                        var fragmentEnd = toTimeUtc < range.End ? toTimeUtc : range.End;

                        var fragment = new RecordFragment(fragmentStart, fragmentEnd, fragmentType);
                        FragmentMerger.AppendMerged(fragments, fragment, 3);
                        // Merging may leave the count unchanged, so the limit is checked after
                        // each append. This break leaves only the range loop, and the while
                        // condition then ends the walk.
                        if (fragments.Count == 100000)
                        {
                            break;
                        }
                    }
                }

                // Steps to the next file, which makes the file order set the order in which
                // fragments are appended.
                file = TryFindNextFile(file);
            }

            timer.UnregisterPath(String.Format("Finish reading fragments from {0}, to {1}, looked files={2}; finished by timeOut={3}; finished by Cycle={4})", fromTimeUtc, toTimeUtc, filesLooked, timedOut, cycleDetected));
            return fragments;
        }
    }

    #endregion

    #region Events support

    /// <summary>
    /// Subscribed to each stream's Disposing event, and it removes the stream from the tracked
    /// list.
    /// </summary>
    public void OnStreamCompleted(IArchiveReaderSource stream)
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException("MediaReaderBase");
            }

            _streams.Remove(stream);
        }
    }

    #endregion

    #region IDisposable joy

    public virtual void Dispose()
    {
        lock (_syncRoot)
        {
            if (_isDisposed)
            {
                return;
            }

            try
            {
                // Nothing in the loop body shrinks the list. Each pass relies on the disposed
                // stream's Disposing handler, OnStreamCompleted, removing it. That handler can
                // take _syncRoot on this thread because Monitor locks are re-entrant, and
                // _isDisposed is still false at that point.
                while (_streams.Count > 0)
                {
                    if (_streams[_streams.Count - 1] != null)
                    {
                        ((IDisposable)_streams[_streams.Count - 1]).Dispose();
                    }
                }

                // The list is cleared only after every stream is gone. An exception is logged, and
                // the reader is still marked disposed.
                _streams = null;
            }
            catch (Exception e)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(e, "Ошибка в  MediaReaderBase.Dispose.");
            }

            _isDisposed = true;
        }
    }

    #endregion
}

/// <summary>
/// The result of CreateChunkSet: the chunks, possibly holding null slots, with a stream status that
/// CreateChunkSet sets to OK.
/// </summary>
internal class ChunkSet
{
    public MediaChunkWithDependencies[] Chunks;

    public MediaStreamStatuses Status;
}
