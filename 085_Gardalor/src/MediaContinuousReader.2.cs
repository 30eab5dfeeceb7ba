/*
 * Streams archived media chunks from file to file, starting near a given time. The constructor
 * calls Initialize, which seeks a reader to the start and leaves the first batch in _buffer along
 * with a status. Read hands out that first chunk once, then refills the buffer through ReadChunks,
 * which crosses file boundaries with FindNextFile and the reader factory. Reader, session, buffer,
 * status and last chunk are shared across calls, and every public member runs under _syncRoot.
 */
using System;
using Gardalor;
using Gardalor.NewArchive;

internal class MediaContinuousReader : IMediaStreamBase<MediaChunkWithDependencies>, IDisposable, IMediaReader2
{
    private IArchiveFileReader _reader;

    private ArchiveFileSession _session;

    private readonly IReaderFactory _readerFactory;

    private readonly IFileNavigator _fileNavigator;

    private MediaStreamStatuses _status;

    private bool _disposed;

    /// <summary>
    /// Passed by ref to ReaderHelper.AppendChunks and set by Read's first-read path, so chunk
    /// continuity is carried across reads.
    /// </summary>
    private MediaChunkWithDependencies _lastChunk;

    private int _readCounter;

    public event Action<IMediaReader2> Disposed;

    private readonly IMcLogger _logger = Logger.GetLogger("ArchiveServerSelects");

    /// <summary>
    /// Starts empty, and after a successful Initialize it holds the chunks found at the seek
    /// position; Read takes its first element on the first call.
    /// </summary>
    private MediaChunkWithDependencies[] _buffer = new MediaChunkWithDependencies[0];

    private readonly object _syncRoot = new object();

    /// <summary>
    /// Stays true until a Read with a non-zero count gets past the first-chunk step, so a
    /// zero-count first Read leaves it set.
    /// </summary>
    private bool _isFirstRead = true;

    public MediaContinuousReader(DateTime time, SearchTypes searchType, IReaderFactory readerFactory, IFileNavigator fileNavigator)
    {
        lock (_syncRoot)
        {
            _readerFactory = readerFactory;
            _fileNavigator = fileNavigator;
            Initialize(time, searchType);
        }
    }

    public void Dispose()
    {
        lock (_syncRoot)
        {
            if (_disposed)
            {
                return;
            }

            // Subscribers are notified before the reader and session are released, while they
            // still exist.
            OnDisposed();

            // The empty using blocks dispose _reader and _session, and they also work when either
            // is null.
            using (_reader)
            {
            }
            using (_session)
            {
            }

            _buffer = null;
            _disposed = true;
        }
    }

    public MediaChunkWithDependencies[] Read(ArchiveSessionTarget readParams, out MediaStreamStatuses status)
    {
        lock (_syncRoot)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("MediaContiniusReader");
            }

            if (readParams.Count < 0)
            {
                throw new ArgumentOutOfRangeException("readParams");
            }

            // The result array is sized to the requested count and later trimmed, so fewer chunks
            // than requested can come back.
            MediaChunkWithDependencies[] result = new MediaChunkWithDependencies[readParams.Count];
            int index = 0;
            // A copy of the request whose Count is lowered when the first call has already
            // supplied one chunk.
            var rest = new ArchiveSessionTarget()
            {
                KeyFramesOnly = readParams.KeyFramesOnly,
                Count = readParams.Count,
                Forward = readParams.Forward,
                IntervalMs = readParams.IntervalMs
            };
            if (_isFirstRead && _status == MediaStreamStatuses.Ok)
            {
                if (readParams.Count == 0)
                {
                    status = _status;
                    return result;
                }
                MediaChunkWithDependencies chunk;
                // With key frames requested and a non-zero frame type at the head of the buffer,
                // the head's first dependency is returned on its own, and one key frame is read
                // backward.
                if (readParams.KeyFramesOnly && _buffer[0].Chunk.Header.FrameInfo.FrameType != 0)
                {
                    chunk = new MediaChunkWithDependencies()
                    {
                        Chunk = _buffer[0].Dependencies[0],
                        Dependencies = new ArchiveMediaChunk[0]
                    };
                    ReadChunks(new ArchiveSessionTarget()
                    {
                        KeyFramesOnly = true,
                        Count = 1,
                        Forward = false,
                        IntervalMs = 0
                    });
                }
                else
                {
                    chunk = _buffer[0];
                }
                _lastChunk = chunk;
                result[index++] = chunk;
                // Example: a first Read for 5 chunks returns the buffered chunk plus 4 more from
                // ReadChunks.
                rest.Count--;
            }
            // A failed Initialize, or a failed key-frame read, ends the call with whatever was
            // collected.
            if (_status == MediaStreamStatuses.Error)
            {
                status = _status;
                return ReaderHelper.TrimResult(result);
            }

            _isFirstRead = false;
            ReadChunks(rest);
            // This copies rest.Count entries from the buffer that ReadChunks has just rebuilt to
            // that length.
            for (int i = 0; i < rest.Count; i++)
            {
                result[index++] = _buffer[i];
            }

            status = _status;
            return ReaderHelper.TrimResult(result);
        }
    }

    private void OnDisposed()
    {
        Action<IMediaReader2> action = Disposed;
        if (action != null)
        {
            action(this);
        }
    }

    /// <summary>
    /// Both fields are cleared first so that TryOpenAt's CloseReader has nothing stale to dispose.
    /// </summary>
    private void Initialize(DateTime time, SearchTypes searchType)
    {
        _reader = null;
        _session = null;
        IArchiveFileReader reader = _readerFactory.TryCreateReader(time, searchType);
        if (reader == null)
        {
            SetError();
            return;
        }
        // For nearest searches, files are tried forward from the time first, then a fresh reader
        // is switched one file back and tried backward.
        if (SearchTypeHelper.IsNearest(searchType))
        {
            if (TryOpenAt(time, searchType, reader, true))
            {
                return;
            }
            reader = _readerFactory.TryCreateReader(time, searchType);
            if (reader == null)
            {
                SetError();
                return;
            }
            reader = ReaderHelper.SwitchReader(false, reader, _readerFactory);
            if (reader == null)
            {
                SetError();
                return;
            }
            if (TryOpenAt(time, searchType, reader, false))
            {
                return;
            }
            SetError();
        }
        else
        {
            // Only Next and StrictNext walk forward across files; other searches walk backward.
            if (TryOpenAt(time, searchType, reader, searchType == SearchTypes.Next || searchType == SearchTypes.StrictNext))
            {
                return;
            }
            SetError();
        }
    }

    /// <summary>
    /// This loops over files in one direction until a seek yields usable chunks, and it returns
    /// false when the factory has no more files.
    /// </summary>
    private bool TryOpenAt(DateTime time, SearchTypes searchType, IArchiveFileReader reader, bool forward)
    {
        do
        {
            CloseReader();
            _reader = reader;
            _session = _reader.Seek(time, searchType, true);
            FileReadingStatuses fileReadingStatus = _session.Status;
            if (fileReadingStatus == FileReadingStatuses.Ok)
            {
                ApplyChunks();
                return true;
            }
            // The frame found needs earlier frames, so they are gathered from previous files;
            // failing that, the seek is retried as StrictPrev on the same file.
            if (fileReadingStatus == FileReadingStatuses.NeedDependens)
            {
                if (TryLoadDependencies())
                {
                    ApplyChunks();
                    return true;
                }

                _session.Dispose();
                _session = _reader.Seek(time, SearchTypes.StrictPrev, false);
                if (_session.Status == FileReadingStatuses.Ok)
                {
                    ApplyChunks();
                    return true;
                }
            }
            reader = ReaderHelper.SwitchReader(forward, _reader, _readerFactory);
        }
        while (reader != null);
        return false;
    }

    private bool TryLoadDependencies()
    {
        FrameEntry first = _session.Chunks[0];
        // Example: a frame at GOP position 5 with 2 dependencies available in its file is missing
        // 3.
        int missing = first.GopPosition - first.AvailableCount;
        IArchiveFileReader reader = _readerFactory.TryCreatePrevReader(_reader.CurrentFile);
        while (true)
        {
            if (missing == 0)
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                return true;
            }
            if (reader == null)
            {
                return false;
            }
            ChunkTimeKey fileEnd = reader.CurrentFile.Disk.Range.End;
            using (ArchiveFileSession session = reader.Seek(fileEnd.Time, SearchTypes.Exact, true))
            {
                FrameEntry entry = session.Chunks[0];
                // If the previous file's last frame is in another group, or sits deeper in the GOP
                // than the count still missing, the gap cannot be filled.
                if (entry.Chunk.Info.GroupId != first.Chunk.Info.GroupId || missing < entry.GopPosition)
                {
                    reader.Dispose();
                    return false;
                }
                // Dependencies are filled from the back: first the previous file's last chunk,
                // then AvailableCount−1 of its own dependencies. With missing 3 and an entry with
                // AvailableCount 2, slots 2 and 1 are filled and 1 remains for the next earlier
                // file.
                first.Dependencies[--missing] = entry.Chunk;
                int source = entry.DependencyCount - 1;
                for (int j = entry.AvailableCount - 1; j > 0; j--)
                {
                    first.Dependencies[--missing] = entry.Dependencies[source--];
                }
            }
            reader = ReaderHelper.SwitchReader(false, reader, _readerFactory);
        }
    }

    private void ApplyChunks()
    {
        // The status and buffer are replaced together from the session's current chunks.
        ConvertedChunks converted = ReaderHelper.BuildResult(_session.Chunks);
        _status = converted.Status;
        _buffer = converted.Chunks;
    }

    private void SetError()
    {
        _status = MediaStreamStatuses.Error;
    }

    /// <summary>
    /// Rebuilds _buffer to a.Count entries, reading from the current session and moving to adjacent
    /// files at end of file, until the count is met or an error stops it.
    /// </summary>
    private void ReadChunks(ArchiveSessionTarget a)
    {
        long startTicks = Environment.TickCount;
        _buffer = new MediaChunkWithDependencies[a.Count];
        _status = MediaStreamStatuses.Ok;
        int num = 0;
        while (num < a.Count)
        {
            if (ReaderHelper.IsEndOfFile(_session))
            {
                // The next file is looked up before the current reader is disposed, because the
                // lookup needs its CurrentFile.
                FileHandleRecord nextFile = FindNextFile(_reader.CurrentFile, a, _buffer, num);
                _reader.Dispose();
                if (nextFile == null)
                {
                    _status = MediaStreamStatuses.Error;
                    return;
                }
                _reader = _readerFactory.TryCreateReader(nextFile);
                if (_reader == null)
                {
                    _status = MediaStreamStatuses.Error;
                    return;
                }
                _session.Dispose();
                _session = ReaderHelper.OpenSession(a, _reader);
                if (!ReaderHelper.IsSessionValid(_session))
                {
                    // On an invalid session, the loop goes back to the end-of-file check, which
                    // can move on to another file.
                    continue;
                }
                ReaderHelper.AppendChunks(ref _lastChunk, _buffer, _session.Chunks, a, ref num);
            }
            else
            {
                // Only the chunks still missing are requested from the current file.
                int remaining = a.Count - num;
                ArchiveSessionTarget target = new ArchiveSessionTarget()
                {
                    KeyFramesOnly = a.KeyFramesOnly,
                    Count = remaining,
                    Forward = a.Forward,
                    IntervalMs = a.IntervalMs
                };
                _session.AttachFile(target);
                ReaderHelper.AppendChunks(ref _lastChunk, _buffer, _session.Chunks, a, ref num);
            }
        }
        double elapsedSeconds = (Environment.TickCount - startTicks) / 1000d;
        // TickCount is in milliseconds, so the log fires for reads of at least 300 ms, or on every
        // 1000th call, the first call included, since the counter starts at 0.
        if (elapsedSeconds >= 0.3 || _readCounter++ % 1000 == 0)
        {
            string str = String.Format("Прочитано {0} кадров, за время {1:0.000} секунд.\nПараметры чтения: Только I-кадры = {2}, чтение вперед = {3}, время между двумя прочитанными кадрами = {4} мс", new object[] { a.Count, elapsedSeconds, a.KeyFramesOnly, a.Forward, a.IntervalMs });
            _logger.LogDebug(str);
        }
    }

    /// <summary>
    /// Walks in the read direction from file a and returns the first file that is not entirely
    /// within b.IntervalMs of the last buffered frame, or null when none is left.
    /// </summary>
    private FileHandleRecord FindNextFile(FileHandleRecord a, ArchiveSessionTarget b, MediaChunkWithDependencies[] e, int i)
    {
        while (true)
        {
            FileHandleRecord candidate = (b.Forward
                ? _fileNavigator.TryFindNextFile(a)
                : _fileNavigator.TryFindPrevFile(a));
            if (candidate == null)
            {
                return null;
            }
            bool flag = true;
            if (i > 0)
            {
                DateTime dateTime = e[i - 1].Chunk.Header.FrameInfo.Timestamp;
                double totalMilliseconds = Math.Abs(dateTime.Subtract(candidate.Disk.Range.Start.Time).TotalMilliseconds);
                double totalMilliseconds1 = Math.Abs(dateTime.Subtract(candidate.Disk.Range.End.Time).TotalMilliseconds);
                // Example: with a 1000 ms interval and the last frame at 10:00:00.000, a file from
                // 10:00:00.200 to 10:00:00.800 gives a maximum of 800 ms and is skipped. When
                // nothing is buffered yet, the first candidate is accepted.
                if (Math.Max(totalMilliseconds, totalMilliseconds1) < b.IntervalMs)
                {
                    flag = false;
                }
            }
            if (flag)
            {
                return candidate;
            }
            a = candidate;
        }
    }

    private void CloseReader()
    {
        // The session is released before its reader, and both fields are nulled so that later
        // disposal skips them.
        if (_session != null)
        {
            _session.Dispose();
            _session = null;
        }
        if (_reader != null)
        {
            _reader.Dispose();
            _reader = null;
        }
    }
}
