/*
 * Admits file items under a shared lock. LinkFile asks the subclass whether an item fits, flushes
 * once if not, and retries; if the item still does not fit, its links are removed.
 * QueuedFlushScheduler records each accepted item with its size and applies a reservation for it.
 * A flush releases the oldest entries and undoes their reservations.
 */
using System.Collections.Generic;

struct PendingEntry
{
    public readonly nint Pointer;

    public readonly int Size;

    public PendingEntry(nint a, int b)
    {
        Pointer = a;
        Size = b;
    }
}

abstract class QueuedFlushScheduler : WriteCoordinator
{
    private readonly System.Collections.Generic.Queue<PendingEntry> pending = new System.Collections.Generic.Queue<PendingEntry>();

    protected QueuedFlushScheduler(ILinkTable a)
        : base(a)
    {
    }

    protected override void FlushPending()
    {
        if (pending.Count == 0)
        {
            return;
        }
        // Releases a fifth of the queue, rounded down but at least one, oldest first: 12 pending
        // release 2, and 3 pending release 1.
        for (int a = System.Math.Max(pending.Count / 5, 1), b = 0; b < a; b++)
        {
            PendingEntry e = pending.Dequeue();
            ApplyReservation(e.Size, false);
            ReleasePointer(e.Pointer);
        }
    }

    protected override void OnItemAccepted(FileAccessEvent a, FolderSnapshot b)
    {
        PendingEntry e = new PendingEntry(a.Pointer, b.Size);
        pending.Enqueue(e);
        ApplyReservation(e.Size, true);
    }

    protected abstract void ApplyReservation(int a, bool b);
}

abstract class WriteCoordinator : IFileLinkUpdater
{
    protected readonly ILinkTable Writer;

    protected readonly object SyncRoot = new object();

    protected WriteCoordinator(ILinkTable a)
    {
        Writer = a;
    }

    public void LinkFile(FileAccessEvent a, FolderSnapshot b)
    {
        lock (SyncRoot)
        {
            if (!CanAccept(a, b))
            {
                FlushPending();
            }
            if (CanAccept(a, b))
            {
                OnItemAccepted(a, b);
                return;
            }
            ReleasePointer(a.Pointer);
        }
    }

    protected void ReleasePointer(nint a)
    {
        Writer.RemoveLinks(a);
    }

    protected abstract bool CanAccept(FileAccessEvent a, FolderSnapshot b);

    protected abstract void FlushPending();

    protected abstract void OnItemAccepted(FileAccessEvent a, FolderSnapshot b);
}
