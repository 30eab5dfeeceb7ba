/*
 * Serves seeks and continued reads over one archive file. SeekRecord finds a record by time
 * through FileReaderHelpers, reads it with its dependency chain and returns a result whose read
 * callback is ReadFileData. ReadFileData then fills more batches by stepping record headers from
 * the last one reached. Subclasses supply the current file, its file-entry list and the readers
 * for headers and chunk data at a position. SeekRecord, ReadFileData and Dispose all run under
 * syncRoot and share _result and the cursor _lastReadFileLink, so a new seek disposes the previous
 * result and restarts the cursor.
 */
using System;
using System.Collections.Generic;
using Gardalor.NewArchive;
using ChunkEntry = RecordBatch; // a block read: its head chunk and the chunks it depends on
using FileReadingResult = ContinuousFileReader; // a seek's result, which reads the next batches on
using FileReadRequest = ReadParams; // what a read asks for, under its built name

/// <summary>
/// Implements IArchiveSearcher so the helpers can query CurrentFile and GetFileLinks back through
/// this object.
/// </summary>
internal abstract class FileReaderBase : IDisposable, IArchiveSearcher
{
    /// <summary>
    /// The only live result; each seek and Dispose dispose it before replacing or clearing it.
    /// </summary>
    private FileReadingResult _result;
    /// <summary>
    /// Cursor for continued reads: the header GetNextFileLink steps on from. It stays null after a
    /// seek that failed or found nothing.
    /// </summary>
    private StoredRecord2 _lastReadFileLink;
    protected readonly ILinkTable index;
    protected object syncRoot = new object();
    protected bool disposed;
    protected Dictionary<Guid, DriveCacheService> filesById;
    public abstract FileAccessEvent CurrentFile { get; }
    public abstract FolderSnapshot GetFileLinks();
    /// <summary>
    /// Reads the record header at a file position; handed to the helpers as a HeaderReader, while
    /// ReadChunkData is handed over as a ChunkReader.
    /// </summary>
    protected abstract StoredRecord2 GetFileLinkByFilePosition(long position);
    protected abstract RecordSnapshot ReadChunkData(long position);

    protected FileReaderBase(ILinkTable index, Dictionary<Guid, DriveCacheService> filesById)
    {
        this.index = index;
        this.filesById = filesById;
    }

    public IDataWriter SeekRecord(DateTime fileTime, SearchTypes searchType, bool loadContent)
    {
        lock (syncRoot)
        {
            if (disposed)
                throw new ObjectDisposedException("FileReaderBase");

            // An earlier result is disposed here, so a caller cannot go on reading from a result
            // of a previous seek.
            if (_result != null)
            {
                _result.Dispose();
                _result = null;
            }

            _lastReadFileLink = null;

            StoredRecord2 fileLink;
            var counter = 0;
            // A file marked for deletion yields an error result without any read.
            if (ArchiveRecord.FromNative(CurrentFile.Pointer).Status == FileStatuses.WaitingDeletion)
            {
                return HandleErrorDuringFileRead();
            }

            if (!FileReaderHelpers.TryFindChunk(fileTime, searchType,
                new FileReaderHelpers.HeaderReader(GetFileLinkByFilePosition),
                out fileLink,
                ref counter,
                this,
                index))
            {
                // The counter only grows on header read failures, so reaching MaxReadAttempts
                // means repeated failures; below it, the search simply found no matching record
                // and the result reports end of file.
                return counter >= FileReaderHelpers.MaxReadAttempts
                    ? HandleErrorDuringFileRead()
                    : HandleReachEOFDuringFileRead();
            }

            try
            {
                // Reads the found record together with the records it depends on; loadContent is
                // passed straight through.
                var result = ClusterChainReader.ReadChain(fileLink,
                    new FileReaderHelpers.HeaderReader(GetFileLinkByFilePosition),
                    new FileReaderHelpers.ChunkReader(ReadChunkData),
                    loadContent);

                _result = new FileReadingResult(ReadFileData)
                {
                    ReadingStatus = result.Status,
                    Batches = result.Chunks
                };
                // The cursor starts at the head of the first batch, so the next ReadFileData call
                // continues from there.
                _lastReadFileLink = _result.Batches[0].Head.Record;
                return _result;
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли прочитать зависимости с диска.");
                return HandleErrorDuringFileRead();
            }
        }
    }

    /// <summary>
    /// Each call builds a new array of FramesCount batches, replacing Batches, and fills it head
    /// chunk only by stepping from the cursor. The loop ends when the array is full, when no next
    /// record exists, or when MaxReadAttempts failures add up.
    /// </summary>
    private void ReadFileData(FileReadRequest readRequest)
    {
        lock (syncRoot)
        {
            if (disposed)
                throw new ObjectDisposedException("FileRaederBase");

            // Error and end-of-file results leave no cursor, so reading on from them throws here.
            if (_lastReadFileLink == null)
                throw new Exception("_lastReadChunkHeader");

            if (readRequest == null)
                throw new ArgumentNullException("mediaReadParams");

            var chunksCount = readRequest.FramesCount;
            if (chunksCount < 1)
                throw new ArgumentOutOfRangeException("mediaReadParams");

            var filesNode = new ChunkEntry[chunksCount];
            _result.Batches = filesNode;
            // Passed by ref to GetNextFileLink, so header read failures and chunk read failures
            // count toward the same limit.
            var internalErrorCounter = 0;
            var chunksRead = 0;
            while (chunksRead < chunksCount && internalErrorCounter < FileReaderHelpers.MaxReadAttempts)
            {
                // Deletion is checked again on every pass, so a read in progress stops with an
                // error once the file is marked.
                if (ArchiveRecord.FromNative(CurrentFile.Pointer).Status == FileStatuses.WaitingDeletion)
                {
                    _result.ReadingStatus = FileReadingStatuses.ReadErrorOccured;
                    return;
                }

                DateTime? lastChunkTime = null;
                // Only chunks read in this call give a reference time. The first step of each call
                // has none, so neither this time-based skip nor the one in GetNextFileLink applies
                // to it.
                if (chunksRead > 0)
                    lastChunkTime = filesNode[chunksRead - 1].Head.Key.KeyData.DataFromSql.TimeStamp;

                _lastReadFileLink = FileReaderHelpers.GetNextFileLink(
                    _lastReadFileLink,
                    readRequest,
                    new FileReaderHelpers.HeaderReader(GetFileLinkByFilePosition),
                    this,
                    index,
                    lastChunkTime,
                    ref internalErrorCounter);

                // No next record: the loop stops and the status falls through to end of file.
                if (_lastReadFileLink == null)
                    break;

                // Records with a non-zero size (frames that depend on earlier ones) are skipped when
                // the read is backward or takes only I-frames.
                var requiresSources = !readRequest.ReadForvard || readRequest.OnlyIFrames;
                var restartReading = false;
                // Rejects a record too close in time to the last accepted one. With SkipTime 500,
                // a previous chunk at 10:00:00.000 and a candidate at 10:00:00.300 give 300 < 500,
                // so it is skipped, yet the cursor has already moved onto it.
                if (chunksRead > 0)
                    restartReading = Math.Abs(filesNode[chunksRead - 1].Head.Key.KeyData.DataFromSql.TimeStamp.Subtract(_lastReadFileLink.Timestamp).TotalSeconds) * 1000 <
                                            readRequest.SkipTime;

                if (!((requiresSources && _lastReadFileLink.Size > 0) | restartReading))
                {
                    try
                    {
                        // Only the head chunk is read here; unlike the seek, no dependencies are
                        // loaded.
                        filesNode[chunksRead] = new ChunkEntry
                        {
                            Head = ReadChunkData(_lastReadFileLink.Offset)
                        };
                        chunksRead++;
                    }
                    catch (Exception ex)
                    {
                        ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли прочитать данные с диска.");
                        // The cursor already points at the failed record, so the next pass steps
                        // past it.
                        internalErrorCounter++;
                    }
                }
            }

            FileReadingStatuses status;
            // Slots left unfilled stay null. A full array counts as Success even if errors
            // occurred; otherwise reaching the error limit takes precedence over end of file.
            if (chunksRead == chunksCount)
            {
                status = FileReadingStatuses.Success;
            }
            else if (internalErrorCounter >= FileReaderHelpers.MaxReadAttempts)
            {
                status = FileReadingStatuses.ReadErrorOccured;
            }
            else
            {
                status = FileReadingStatuses.ReachEndOfFile;
            }

            _result.ReadingStatus = status;
        }
    }


    /// <summary>
    /// Both handlers install a result that carries only a status; the cursor stays null.
    /// </summary>
    private IDataWriter HandleReachEOFDuringFileRead()
    {
        _result = new FileReadingResult(ReadFileData)
        {
            ReadingStatus = FileReadingStatuses.ReachEndOfFile,
        };
        return _result;
    }

    private IDataWriter HandleErrorDuringFileRead()
    {
        _result = new FileReadingResult(ReadFileData)
        {
            ReadingStatus = FileReadingStatuses.ReadErrorOccured,
        };
        return _result;
    }

    /// <summary>
    /// Repeated calls do nothing; after the first, SeekRecord and ReadFileData throw
    /// ObjectDisposedException.
    /// </summary>
    public virtual void Dispose()
    {
        lock (syncRoot)
        {
            if (disposed)
                return;

            if (_result != null)
            {
                _result.Dispose();
                _result = null;
            }

            disposed = true;
        }
    }
}
