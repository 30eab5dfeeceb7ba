/*
 * Helpers and small record types for archive writing. SelectNextArchive picks which of two write
 * queues to drain next by comparing the timestamps of their head chunks. BuildWriteEntry turns a
 * WriteRecord's header into a new chunk for the same stream, and FindMatchingCandidates lists the
 * thinning layers a throttle would accept for a chunk, highest first. PendingSaveQueueBase
 * collects archive indexes under a lock and hands out batches, oldest first, until a subclass's
 * file-count threshold is met. FilePointerSorter orders file pointers by creation time, and
 * WriterState bundles a writer's mutable lists.
 */
using System.Collections.Concurrent;
using Archive;
using Gardalor.NewArchive;
using ArchiveSourceKey = ArchiveMediaKey; // the write queue's key: the chunk's stream description (MediaChunk.Description)
using LayerKey = ArchiveMediaDescriptionKey; // a stream and its thinning layer, the same two constructor arguments

class WriteQueuePair
{
    public readonly ConcurrentQueue<MediaChunk> WriteQueue;
    public readonly ArchiveSourceKey Provider;

    public WriteQueuePair(ConcurrentQueue<MediaChunk> a, ArchiveSourceKey b)
    {
        WriteQueue = a;
        Provider = b;
    }
}

class StatusWithId
{
    public readonly Gardalor.NewArchive.WriteStatus Status;
    public readonly System.Guid Id;

    public StatusWithId(Gardalor.NewArchive.WriteStatus a, System.Guid b)
    {
        Status = a;
        Id = b;
    }
}

static class ArchiveWriteHelpers
{
    /// <summary>
    /// Returns the pair whose queue should be written from next, or null when neither head holds a
    /// chunk; a null pair or an empty queue never wins. A head chunk timestamped more than five
    /// minutes ahead is chosen at once, with a checked before b, so two such heads go to a.
    /// Otherwise the earlier timestamp wins and ties go to b: heads at t and t+1s select a, and two
    /// heads at t select b.
    /// </summary>
    public static WriteQueuePair SelectNextArchive(WriteQueuePair a, WriteQueuePair b)
    {
        MediaChunk e = null;
        MediaChunk i = null;
        if (a != null)
        {
            a.WriteQueue.TryPeek(out e);
        }
        if (b != null)
        {
            b.WriteQueue.TryPeek(out i);
        }
        if (a == null)
        {
            // The casts to object force a reference comparison with null, bypassing any equality
            // operator MediaChunk may define.
            if (b == null || (object)i == null)
            {
                return null;
            }
            return b;
        }
        if (b == null)
        {
            if ((object)e == null)
            {
                return null;
            }
            return a;
        }
        if ((object)i == null && (object)e == null)
        {
            return null;
        }
        if ((object)i == null)
        {
            return a;
        }
        if ((object)e == null)
        {
            return b;
        }
        if (IsStale(e.DataFromSql.TimeStamp))
        {
            return a;
        }
        if (IsStale(i.DataFromSql.TimeStamp))
        {
            return b;
        }
        if (e.DataFromSql.TimeStamp < i.DataFromSql.TimeStamp)
        {
            return a;
        }
        return b;
    }

    /// <summary>
    /// Serializes the record's header into a fresh buffer and wraps it as the payload of a new
    /// chunk that reuses the source chunk's description and SQL data.
    /// </summary>
    public static MediaChunk BuildWriteEntry(WriteRecord a, MediaChunk b)
    {
        byte[] d = SerializeHeader(a);
        Gardalor.IReferencedBytes e = ByteArrayFactory.Create(d);
        return MediaChunk.Create(b.Description, b.DataFromSql, (byte[])null, e);
    }

    public static byte[] SerializeHeader(WriteRecord a)
    {
        ArchiveHeader e = a.Header;
        byte[] b = new byte[ArchiveHeader.HeaderSize];
        BinarySerializer.Write(e, b, 0);
        return b;
    }

    /// <summary>
    /// True only for times more than five minutes ahead of the current UTC clock, so past times of
    /// any age return false; DateTime comparison ignores Kind, so a local time is compared as-is.
    /// </summary>
    public static bool IsStale(System.DateTime a)
    {
        return a > System.DateTime.UtcNow.AddMinutes(5);
    }

    /// <summary>
    /// Every status other than these two returns false.
    /// </summary>
    public static bool IsTerminalStatus(WriteRecord a)
    {
        return a.Status == Gardalor.NewArchive.WriteStatus.NoRecord || a.Status == Gardalor.NewArchive.WriteStatus.WrittenToDisk;
    }

    /// <summary>
    /// Keeps the registry's layers for the chunk's stream that the throttle accepts at the chunk's
    /// timestamp, and returns them with the greatest Layer first.
    /// </summary>
    public static System.Collections.Generic.List<ThinningLayer> FindMatchingCandidates(LayerThrottle a, MediaChunk b, IDownloadRegistry e)
    {
        System.Collections.Generic.List<ThinningLayer> i = e.GetEntries(b.Description);
        return SortDescending(FilterAccepted(a, i, b));
    }

    private static System.Collections.Generic.List<ThinningLayer> SortDescending(System.Collections.Generic.List<ThinningLayer> a)
    {
        System.Collections.Generic.List<ThinningLayer> b = new System.Collections.Generic.List<ThinningLayer>();
        b.AddRange(a);
        b.Sort(CompareDescending);
        return b;
    }

    private static System.Collections.Generic.List<ThinningLayer> FilterAccepted(LayerThrottle a, System.Collections.Generic.List<ThinningLayer> b, MediaChunk e)
    {
        System.Collections.Generic.List<ThinningLayer> i = new System.Collections.Generic.List<ThinningLayer>();
        foreach (ThinningLayer x in b)
        {
            // Each candidate layer is judged as though this chunk were written to it, using the
            // chunk's frame time.
            ThrottleRequest cx = new ThrottleRequest(new LayerKey(e.Description, x.Layer), false, e.DataFromSql.TimeStamp);
            if (a.ShouldAccept(cx))
            {
                i.Add(x);
            }
        }
        return i;
    }

    /// <summary>
    /// Negating CompareTo reverses the natural Layer order, so List.Sort puts larger layers first.
    /// </summary>
    public static int CompareDescending(ThinningLayer a, ThinningLayer b)
    {
        return -a.Layer.CompareTo(b.Layer);
    }
}

class TimedLayerKey
{
    public readonly LayerKey Key;
    public readonly System.DateTime Timestamp;

    public TimedLayerKey(LayerKey a, System.DateTime b)
    {
        Key = a;
        Timestamp = b;
    }
}

class ArchiveHeader2
{
    public readonly long Offset;
    public readonly long Length;
    public readonly StreamKey Stamp;

    public static readonly byte[] Signature = new byte[]{95, 218, 223, 101, 65, 223, 163, 219, 20, 226, 119, 124, 249, 6, 155, 115, 116, 28, 99, 213, 195, 234, 175, 23, 117, 243, 155, 71, 0, 26, 26, 112}; // 0x5F, 0xDA, 0xDF, 0x65, 0x41, 0xDF, 0xA3, 0xDB, 0x14, 0xE2, 0x77, 0x7C, 0xF9, 0x06, 0x9B, 0x73, 0x74, 0x1C, 0x63, 0xD5, 0xC3, 0xEA, 0xAF, 0x17, 0x75, 0xF3, 0x9B, 0x47, 0x00, 0x1A, 0x1A, 0x70

    public static int RecordSize
    {
        get
        {
            return ArchiveStreamKey.SizeInBytes + 16 + Signature.Length;
        }
    }

    public ArchiveHeader2()
        : this(0L, 0L, default(StreamKey))
    {
    }

    public ArchiveHeader2(long a, long b, StreamKey e)
    {
        Offset = a;
        Length = b;
        Stamp = e;
    }

    /// <summary>
    /// Requires the exact RecordSize length before the loop, so indexing stays within the buffer;
    /// only the leading Signature bytes are compared, and the rest is not inspected.
    /// </summary>
    public static bool MatchesSignature(Gardalor.IReferencedBytes a)
    {
        if (a.Length != RecordSize)
        {
            return false;
        }
        for (int b = 0; b < Signature.Length; b++)
        {
            if (Signature[b] != a[b])
            {
                return false;
            }
        }
        return true;
    }
}

class WriteRecord
{
    public readonly Gardalor.NewArchive.WriteStatus Status;
    public readonly ArchiveHeader Header;

    /// <summary>
    /// Status-only records still get a new header, so SerializeHeader always has one to write.
    /// </summary>
    public WriteRecord(Gardalor.NewArchive.WriteStatus a)
        : this(a, new ArchiveHeader())
    {
    }

    public WriteRecord(Gardalor.NewArchive.WriteStatus a, ArchiveHeader b)
    {
        Status = a;
        Header = b;
    }
}

/// <summary>
/// The threshold is met at 1000 handles: 999 returns false, 1000 returns true.
/// </summary>
class ThousandFileThreshold : PendingSaveQueueBase
{
    protected override bool HasEnoughFiles(System.Collections.Generic.IEnumerable<nint> a)
    {
        return System.Linq.Enumerable.Count(a) >= 1000;
    }
}

abstract class PendingSaveQueueBase : IPendingSaveQueue
{
    private readonly System.Collections.Generic.List<ArchiveIndex> indexes = new System.Collections.Generic.List<ArchiveIndex>();

    private readonly object syncRoot = new object();

    protected abstract bool HasEnoughFiles(System.Collections.Generic.IEnumerable<nint> a);

    /// <summary>
    /// Skips an index that is already held, by ArchiveIndex equality, and also one whose own
    /// handles already meet the threshold, so only indexes that still need merging are kept.
    /// </summary>
    public void Enqueue(ArchiveIndex a)
    {
        lock (syncRoot)
        {
            if (indexes.Contains(a))
            {
                return;
            }
            if (HasEnoughFiles(a.Handles))
            {
                return;
            }
            indexes.Add(a);
        }
    }

    /// <summary>
    /// Merges whole held indexes, ordered by the earliest creation time among their handles, until
    /// the combined handle count meets the threshold. With fewer than two non-empty indexes it
    /// returns false and a stays null; otherwise a and b are always filled and the result says
    /// whether the threshold was met. Nothing is removed here, and b lists the indexes the caller
    /// can pass to Remove. With the 1000 threshold, sizes 600, 300 and 200 by age give 1100 handles
    /// and true.
    /// </summary>
    public bool TryDequeueBatch(out ArchiveIndex a, out System.Collections.Generic.List<ArchiveIndex> b)
    {
        lock (syncRoot)
        {
            a = null;
            b = new System.Collections.Generic.List<ArchiveIndex>();
            System.Collections.Generic.List<nint> t = new System.Collections.Generic.List<nint>();
            // Empty indexes are dropped so the Min calls in the sort never run on an empty
            // sequence.
            System.Collections.Generic.List<ArchiveIndex> x = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(indexes, archiveIndex => archiveIndex.Handles.Length != 0));
            if (x.Count <= 1)
            {
                return false;
            }
            x.Sort(delegate (ArchiveIndex e, ArchiveIndex i)
            {
                System.DateTime db = System.Linq.Enumerable.Min(e.Handles, filePtr => ArchiveRecord.FromNative(filePtr).GetVersion().Created.Time);
                System.DateTime @do = System.Linq.Enumerable.Min(i.Handles, filePtr => ArchiveRecord.FromNative(filePtr).GetVersion().Created.Time);
                return db.CompareTo(@do);
            });
            foreach (ArchiveIndex ch in x)
            {
                t.AddRange(ch.Handles);
                b.Add(ch);
                if (HasEnoughFiles(t))
                {
                    break;
                }
            }
            a = new ArchiveIndex(new ServerIdName(System.Guid.NewGuid(), System.Guid.Empty), t.ToArray());
            return HasEnoughFiles(t);
        }
    }

    public void Remove(ArchiveIndex a)
    {
        lock (syncRoot)
        {
            if (indexes.Contains(a))
            {
                indexes.Remove(a);
            }
        }
    }
}

static class FilePointerSorter
{
    /// <summary>
    /// Sorts in place by each record's version creation time, earliest first; List.Sort is not
    /// stable, so pointers with equal times may swap.
    /// </summary>
    public static void SortByTime(System.Collections.Generic.List<nint> a)
    {
        System.Collections.Generic.List<FileAccessEvent> b = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Select(a, intPtr => new FileAccessEvent(ArchiveRecord.FromNative(intPtr), intPtr)));
        b.Sort(CompareByTime);
        a.Clear();
        a.AddRange(System.Linq.Enumerable.Select(b, sortedFile => sortedFile.Pointer));
    }

    private static int CompareByTime(FileAccessEvent a, FileAccessEvent b)
    {
        ChunkTimeKey e = a.Record.GetVersion().Created;
        System.DateTime i = e.Time;
        return i.CompareTo(b.Record.GetVersion().Created.Time);
    }
}

/// <summary>
/// The readonly fields fix the collection objects but not their contents, and nothing here locks
/// them.
/// </summary>
class WriterState
{
    public readonly Gardalor.NewArchive.FileInitializerDictionary<FileAssociationPair> Initializers = new Gardalor.NewArchive.FileInitializerDictionary<FileAssociationPair>();

    public readonly System.Collections.Generic.List<nint> FilePointers = new System.Collections.Generic.List<nint>();

    public readonly System.Collections.Generic.List<ArchiveStreamKey> PendingArchives = new System.Collections.Generic.List<ArchiveStreamKey>();

    public readonly System.Collections.Generic.List<ArchiveIndex> Indexes = new System.Collections.Generic.List<ArchiveIndex>();

    public readonly System.Collections.Generic.List<ArchiveIndex> CompletedIndexes = new System.Collections.Generic.List<ArchiveIndex>();

    public WriterState()
    {
    }
}
