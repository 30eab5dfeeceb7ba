/*
 * Supports the archive write path. WriteLane pairs a queue of write items with a file handle, and
 * PickEarlierLane chooses which of two lanes to drain next. BuildWriteItem turns a WriteEntry's
 * serialized header into a new item with the same handle and info. CheckThinningRuleToApply
 * returns the layers of a handle that pass the rate limiter, highest level first.
 */
using System;
using System.Collections.Concurrent;
using Gardalor;

class WriteLane
{
    public readonly ConcurrentQueue<ArchiveWriteItem> Items;
    public readonly ArchiveFileHandle Settings;

    public WriteLane(ConcurrentQueue<ArchiveWriteItem> a, ArchiveFileHandle b)
    {
        Items = a;
        Settings = b;
    }

}

class WriteResult
{
    public readonly Gardalor.NewArchive.WriteStatus Status;
    public readonly Guid Id; // fragmentId


    public WriteResult(Gardalor.NewArchive.WriteStatus status,  Guid guId)
    {
        Status = status;

        Id = guId;
    }
}

static class ArchiveWriteHelpers
{
    // метод, который заглядывает в две очереди и сравнивает поля фрагментов и выдает более ранний
    public static WriteLane PickEarlierLane(WriteLane a, WriteLane b)
    {
        ArchiveWriteItem resultA = null;
        ArchiveWriteItem resultB = null;

        // TryPeek only looks at the head item, so choosing a lane removes nothing from either
        // queue.
        if (a != null) a.Items.TryPeek(out resultA); // resultA фрагмент из очереди
        if (b != null) b.Items.TryPeek(out resultB);

        // A missing lane or an empty queue counts as having nothing to offer. Null is returned
        // when neither lane has an item.
        if (a == null)
        {
            if (b == null || resultB == null) return null;
            return b;
        }

        if (b == null)
        {
            if (resultA == null) return null;
            return a;
        }

        if (resultA == null && resultB == null) return null; // обе очереди пусты

        if (resultB == null) return a;
        if (resultA == null) return b;

        // An item ending more than five minutes past the current UTC time wins at once, and lane a
        // is checked first.
        if (IsFarInFuture(resultA.Info.EndUtc))
        {
            return a;
        }
        
        if (IsFarInFuture(resultB.Info.EndUtc))
        {
            return b;
        }
        
        // Otherwise the earlier end time wins, and equal end times go to b.
        if (resultA.Info.EndUtc < resultB.Info.EndUtc)
        {
            return a;
        }
        return b;
    }

    public static ArchiveWriteItem BuildWriteItem(WriteEntry a, ArchiveWriteItem b)
    {
        IReferencedBytes fragmentIdAsBytes = BytesFactory.Create(SerializeHeader(a));
        
        return ArchiveWriteItem.Create(b.FileHandle, 
            b.Info, 
            null, // заглушка 
            fragmentIdAsBytes);
    }

    public static byte[] SerializeHeader(WriteEntry a)
    {
        ArchiveHeader b = a.Header;
        // The buffer is exactly HeaderSize long, and the header is written from offset 0.
        byte[] result = new byte[ArchiveHeader.HeaderSize];
        FSSerialize.Write(b, result, 0);
        return result;
    }

    public static bool IsFarInFuture(DateTime a)
    {
        return a > DateTime.UtcNow.AddMinutes(5);
    }

    public static bool IsFailedStatus(WriteEntry a)
    {
        // True for Ok or SimulationOk, false for any other status.
        return a.Status == Gardalor.NewArchive.WriteStatus.SimulationOk ||
               a.Status == Gardalor.NewArchive.WriteStatus.Ok;
    }

    public static System.Collections.Generic.List<ThinningLayer> CheckThinningRuleToApply(ThinningRateLimiter a, // checker
        ArchiveWriteItem b, // fragment
        IRecordIndex e // resolver
        )
    {
        System.Collections.Generic.List<ThinningLayer> rulesAtLayer = e.GetEntries(b.FileHandle);

        // проверим - актуальны ли эти правила
        return MakeCopyMainList(CutInRelevantRules(a, rulesAtLayer, b));
    }

    private static System.Collections.Generic.List<ThinningLayer> MakeCopyMainList(System.Collections.Generic.List<ThinningLayer> a)
    {
        System.Collections.Generic.List<ThinningLayer> rulesToApply = new System.Collections.Generic.List<ThinningLayer>();
        rulesToApply.AddRange(a);

        // CompareByNumber negates the level comparison, so levels 1 and 2 come out as 2, 1.
        rulesToApply.Sort(new System.Comparison<ThinningLayer>(CompareByNumber));
        return rulesToApply;
    }

    private static System.Collections.Generic.List<ThinningLayer> CutInRelevantRules(ThinningRateLimiter checker, System.Collections.Generic.List<ThinningLayer> rules, ArchiveWriteItem fragment)
    {
        System.Collections.Generic.List<ThinningLayer> result = new System.Collections.Generic.List<ThinningLayer>();
        
        foreach (ThinningLayer rule in rules)
        {
            // Each layer gets its own drive key from the handle and its level, so the limiter
            // keeps time separately per handle and level. The fragment's end time is the request
            // time.
            ThinningRequest job = new ThinningRequest(new ArchiveDrive(fragment.FileHandle, rule.Level),
            fragment.IsTodayPlusDay(),
            fragment.Info.EndUtc);

            // IsAllowed records the time for every key it admits, so this loop changes the
            // limiter's state.
            bool willContinue = checker.IsAllowed(job);
            
            if (willContinue) result.Add(rule);
        }
        
        return result;
    }
    
    public static int CompareByNumber(ThinningLayer a, ThinningLayer b)
    {
        return -a.Level.CompareTo(b.Level);
    }
}
