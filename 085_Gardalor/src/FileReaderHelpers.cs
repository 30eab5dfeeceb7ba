/*
 * Locates archive records by time and steps between them, working only through a HeaderReader and
 * the caller's file entries and current-file version info. TryFindChunk picks a starting file
 * entry and walks the record chain until a record meets the search type, or keeps the one nearest
 * in time when there is no search type. GetNextFileLink steps one record on from a given one,
 * optionally jumping from file entry to file entry to pass over short gaps and records with
 * non-zero size. Header read failures increment a counter the caller owns, and each walk stops at
 * MaxReadAttempts, at an out-of-range position or when no adjacent file entry remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;
using ArchiveTimestamp = ChunkTimeKey; // a record's time and position in its file, under its built name
using FileReadRequest = ReadParams; // what a read asks for, under its built name
using SearchTypesExtensions = ArchiveInfoUtils; // the search-type checks, under their built name

internal class FileReaderHelpers
{
    /// <summary>
    /// Cap on header read failures per operation; callers also compare their counter with it to
    /// tell read errors from end of file.
    /// </summary>
    public const int MaxReadAttempts = 10;

    /// <summary>
    /// Both delegates take a position in the file; HeaderReader yields the record header,
    /// ChunkReader the chunk data.
    /// </summary>
    public delegate StoredRecord2 HeaderReader(long filePosition);

    public delegate RecordSnapshot ChunkReader(long filePosition);

    public static StoredRecord2 GetNextFileLink(StoredRecord2 current,
        FileReadRequest readRequest,
        HeaderReader reader,
        IArchiveSearcher caller,
        ILinkTable index,
        DateTime? lastChunkTime,
        ref int redirectionCounter)
    {
        // Forward reads follow CreatedTicks (where the next record starts) and backward reads follow
        // UpdatedTicks (the previous record's offset) as the position of the next record.
        var nextPosition = readRequest.ReadForvard ? current.CreatedTicks : current.UpdatedTicks;
        // The record's own offset anchors the file-entry search, its linked position anchors chain
        // stepping, and SkipTime becomes the gap in milliseconds.
        return GetNextFileLink(current.Offset, nextPosition, readRequest.ReadForvard, readRequest.SkipTime,
            reader, caller, lastChunkTime, ref redirectionCounter);
    }

    public static bool TryFindChunk(DateTime time,
        SearchTypes searchType,
        HeaderReader reader,
        out StoredRecord2 result,
        ref int redirectionCounter,
        IArchiveSearcher caller,
        ILinkTable index)
    {
        result = null;
        var currentFile = caller.CurrentFile;
        // With reverse set (After, AfterOrEqual, no search type) the search starts at the latest
        // file entry not later than time and walks toward later records via CreatedTicks.
        // Otherwise it starts at the first entry not earlier than time and walks back via
        // UpdatedTicks.
        var reverse = searchType == SearchTypes.After ||
            searchType == SearchTypes.AfterOrEqual ||
            SearchTypesExtensions.IsNoSearchType(searchType);

        // A time outside the file's recorded span fails at once, before any header is read.
        if (!IsEventInInterval(currentFile, time, searchType))
            return false;

        var fileInfo = ArchiveRecord.FromNative(currentFile.Pointer).GetVersion();
        // Fallback start when no file entry passes the time test below.
        var startFile = reverse ? fileInfo.Created : fileInfo.Volume;
        var files = reverse
            ? Enumerable.Reverse(caller.GetFileLinks().Files).ToList()
            : caller.GetFileLinks().Files.ToList();

        foreach (var file in files)
        {
            if ((reverse && file.Time <= time) ||
                (!reverse && file.Time >= time))
            {
                // ByWholeFile reads the matching entry's record directly and does no
                // record-by-record walk.
                if (searchType == SearchTypes.ByWholeFile)
                {
                    result = DoGetFileLink(file.Ordinal, reverse, reader, ref redirectionCounter, caller);
                    return result != null;
                }
                startFile = file;
                break;
            }
        }

        // No entry matched: the last entry in iteration order is read instead, and an empty list
        // fails.
        if (searchType == SearchTypes.ByWholeFile)
        {
            if (files.Any())
            {
                var file = files.Last();
                result = DoGetFileLink(file.Ordinal, reverse, reader, ref redirectionCounter, caller);
                return result != null;
            }
            return false;
        }

        if (!SearchTypesExtensions.IsNoSearchType(searchType))
        {
            var position = startFile.Ordinal;
            while (redirectionCounter < MaxReadAttempts && !IsPositionOutOfRange(currentFile, position))
            {
                var record = DoGetFileLink(position, reverse, reader, ref redirectionCounter, caller);
                if (record == null)
                    break;

                bool found;
                // Example: After 10:00:05 over records at :04, :05, :06; :05 equals time but After
                // is not an OrEqual type and is not later, so the walk goes on and :06 is
                // returned.
                if (record.Timestamp == time &&
                    (searchType == SearchTypes.AfterOrEqual || searchType == SearchTypes.BeforeOrEqual))
                    found = true;
                else if (record.Timestamp > time && reverse)
                    found = true;
                else
                    found = record.Timestamp < time && !reverse;

                if (found)
                {
                    result = record;
                    break;
                }

                // Step to the linked position in the walk's direction; -1 or a position past the
                // last record ends the loop.
                position = reverse ? record.CreatedTicks : record.UpdatedTicks;
            }
        }
        else
        {
            // Nearest search over records :03, :04, :06, :07 for 10:00:05: :04 becomes best at 1s,
            // :06 ties and stays unpicked because the comparison is strict, and :07 at 2s, after
            // time, ends the walk with :04.
            var bestDistance = TimeSpan.MaxValue;
            var position = startFile.Ordinal;
            while (redirectionCounter < MaxReadAttempts && !IsPositionOutOfRange(currentFile, position))
            {
                var record = DoGetFileLink(position, reverse, reader, ref redirectionCounter, caller);
                if (record == null)
                    break;

                var difference = record.Timestamp.Subtract(time);
                if (result == null || difference.Duration() < bestDistance)
                {
                    result = record;
                    bestDistance = difference.Duration();
                }

                var movingAway = (reverse && difference.TotalMilliseconds > 0) ||
                    (!reverse && difference.TotalMilliseconds < 0);
                if (difference.Duration() > bestDistance && movingAway)
                    break;

                position = reverse ? record.CreatedTicks : record.UpdatedTicks;
            }
        }

        return result != null;
    }

    private static StoredRecord2 GetNextFileLink(long position,
        long nextPosition,
        bool forward,
        int discontinuity,
        HeaderReader reader,
        IArchiveSearcher caller,
        DateTime? lastChunkTime,
        ref int redirectionCounter)
    {
        // A gap above 400 ms switches from following the record chain to stepping over file
        // entries: SkipTime 1000 jumps entries, SkipTime 300 reads the record at nextPosition.
        var skipByFiles = discontinuity > 400;
        ArchiveTimestamp current;
        if (skipByFiles)
        {
            ArchiveTimestamp adjacent;
            // In file-entry mode the walk starts at the entry just beyond position, not at
            // nextPosition.
            if (!TryGetAdjacentFile(position, forward, caller, out adjacent))
                return null;
            current = adjacent;
        }
        else
        {
            current = new ArchiveTimestamp(DateTime.MinValue, nextPosition);
        }

        while (redirectionCounter < MaxReadAttempts)
        {
            if (IsPositionOutOfRange(caller.CurrentFile, current.Ordinal))
                return null;

            // Example with a gap of 1000: last chunk at 10:00:00, entries at 10:00:00.5 (500 <
            // 1000, skipped) and 10:00:01.2 (read). Such skips do not count toward the counter.
            if (skipByFiles && lastChunkTime.HasValue &&
                Math.Abs(lastChunkTime.Value.Subtract(current.Time).TotalMilliseconds) < discontinuity)
            {
                ArchiveTimestamp following;
                if (!TryGetAdjacentFile(current.Ordinal, forward, caller, out following))
                    return null;
                current = following;
                continue;
            }

            try
            {
                var record = reader(current.Ordinal);
                // In chain mode any readable header is returned; in file-entry mode only a record
                // of Size 0 is accepted, and others lead on to the next entry.
                if (!skipByFiles || record.Size == 0)
                    return record;
            }
            catch (Exception ex)
            {
                ArchiveLogs.ErrorLogger.LogInfoException(ex, "Не смогли прочитать заголовок данных.");
                // The failed position is passed over by moving to the next file entry below.
                redirectionCounter++;
            }

            ArchiveTimestamp next;
            // No entry beyond the current ordinal in this direction means no further record.
            if (!TryGetAdjacentFile(current.Ordinal, forward, caller, out next))
                return null;
            current = next;
        }

        return null;
    }

    private static StoredRecord2 DoGetFileLink(long position,
        bool reverse,
        HeaderReader reader,
        ref int redirectionCounter,
        IArchiveSearcher caller)
    {
        // Gap 0 keeps file-entry mode off, so the -1 start offset plays no part and the record at
        // position is read; on a read failure the walk falls back to the next file entry in the
        // reverse direction.
        return GetNextFileLink(-1L, position, reverse, 0, reader, caller, null, ref redirectionCounter);
    }

    /// <summary>
    /// Returns the first entry, in list order (reversed for backward), whose ordinal lies strictly
    /// beyond position in the given direction.
    /// </summary>
    private static bool TryGetAdjacentFile(long position, bool forward, IArchiveSearcher caller, out ArchiveTimestamp result)
    {
        result = default(ArchiveTimestamp);
        IEnumerable<ArchiveTimestamp> files;
        if (!forward)
            files = Enumerable.Reverse(caller.GetFileLinks().Files);
        else
            files = caller.GetFileLinks().Files;

        foreach (var file in files)
        {
            if ((forward && file.Ordinal > position) ||
                (!forward && file.Ordinal < position))
            {
                result = file;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Rejects times beyond the file's span on the side the search walks toward: later than the
    /// last record, or earlier than the first, and equal to that edge for a strict search. Nearest
    /// searches are never rejected here.
    /// </summary>
    private static bool IsEventInInterval(FileAccessEvent file, DateTime time, SearchTypes searchType)
    {
        var reverse = searchType == SearchTypes.After ||
            searchType == SearchTypes.AfterOrEqual ||
            SearchTypesExtensions.IsNoSearchType(searchType);
        var fileInfo = ArchiveRecord.FromNative(file.Pointer).GetVersion();

        if (time > fileInfo.Volume.Time && reverse && !SearchTypesExtensions.IsNoSearchType(searchType))
            return false;

        if (time == fileInfo.Volume.Time && reverse &&
            (searchType == SearchTypes.After || searchType == SearchTypes.Before))
            return false;

        if (time < fileInfo.Created.Time && !reverse && !SearchTypesExtensions.IsNoSearchType(searchType))
            return false;

        if (time == fileInfo.Created.Time && !reverse &&
            (searchType == SearchTypes.After || searchType == SearchTypes.Before))
            return false;

        return true;
    }

    /// <summary>
    /// -1 marks a missing link; positions past the last record's ordinal are also out of range.
    /// </summary>
    private static bool IsPositionOutOfRange(FileAccessEvent file, long position)
    {
        var fileInfo = ArchiveRecord.FromNative(file.Pointer).GetVersion();
        return position == -1L || position > fileInfo.Volume.Ordinal;
    }
}
