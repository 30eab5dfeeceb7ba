/*
 * Scans every holder in a synchronizer registry and reports each one whose file writer still has
 * pending data. The check runs under the holder's own lock, and the callback is raised while that
 * lock is still held.
 */
using System;
using System.Collections.Generic;

internal class PendingDataWatcher : IArchiveEventHandler
{
    public event Action<SyncHolder> finishedCallbacks;

    public PendingDataWatcher(Action<SyncHolder> actStart)
    {
        // Assignment replaces any handler list, so the constructor's callback becomes the only
        // subscriber.
        finishedCallbacks = actStart;
    }

    public void OnArchiveEvent(SynchronizerRegistry watchdog)
    {
        using (IEnumerator<KeyValuePair<FileKey, SyncHolder>> entries = watchdog.GetEnumerator())
        {
            while (entries.MoveNext())
            {
                var context = entries.Current.Value;
                if (context != null)
                {
                    lock (context.SyncRoot)
                    {
                        if (context.FileWriter == null)
                            continue;
                        if (context.FileWriter.HasPendingData())
                            RaiseFinished(context);
                    }
                }
            }
        }
    }

    private void RaiseFinished(SyncHolder frame)
    {
        // The delegate is read once into a local, so an unsubscribe between the null check and the
        // call cannot lead to a null invocation.
        var handler = finishedCallbacks;
        if (handler != null)
            handler(frame);
    }
}
