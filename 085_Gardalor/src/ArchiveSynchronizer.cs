/*
 * Admission control for archive synchronization. Each SyncTicket waits on an event until the
 * server-wide SyncCoordinator signals it, then holds one SyncLease at a time. Every BeginScope
 * triggers Flush, which refreshes all tickets, sums the Duration of leased ones and signals idle
 * ones while the total stays under 1.0. All ticket state is guarded by the coordinator's single
 * lock, which nested calls take again reentrantly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

internal class SyncTicket : IDisposable, IScopeFactory
{
    private const int ReleasedTimeoutMs = 120000;
    private readonly ManualResetEvent _evt = new ManualResetEvent(false);
    private SyncLease _existingToken;
    private bool _disposed;
    private readonly double _cost;
    private readonly IFlushable _videoSynchronizationSource;
    private DateTime? _lastDataDateTime;
    private DateTime? _lastReplaceTime;

    public event Action isDisposed;

    public SyncTicket(double cost, IFlushable videoSynchronizationSource)
    {
        _cost = cost;
        _videoSynchronizationSource = videoSynchronizationSource;
    }

    public double Duration => _cost;

    public DateTime? LastDataDateTime
    {
        get
        {
            lock (_videoSynchronizationSource.syncRoot)
                return _lastDataDateTime;
        }
    }

    public DateTime? ReleasedAt
    {
        get
        {
            lock (_videoSynchronizationSource.syncRoot)
                return _lastReplaceTime;
        }
    }

    public bool IsLeased
    {
        get
        {
            lock (_videoSynchronizationSource.syncRoot)
                return _existingToken != null;
        }
    }

    public IScopedTimeRange BeginScope(int millisecondsTimeout, double tokenCost)
    {
        lock (_videoSynchronizationSource.syncRoot)
            _videoSynchronizationSource.Flush();

        // Flushing first lets this very ticket be signaled if there is budget free; otherwise it
        // waits for a Flush from another ticket, and null means the wait timed out.
        if (!_evt.WaitOne(millisecondsTimeout))
            return null;

        lock (_videoSynchronizationSource.syncRoot)
        {
            // Dispose sets the event to wake waiters, so a ticket disposed during the wait lands
            // here and gets null.
            if (_disposed || _existingToken != null)
                return null;

            _existingToken = new SyncLease(tokenCost);
            _existingToken.isDisposed += OnTokenDisposed;

            return _existingToken;
        }
    }

    public void Signal()
    {
        lock (_videoSynchronizationSource.syncRoot)
            _evt.Set();
    }

    public void Refresh()
    {
        lock (_videoSynchronizationSource.syncRoot)
        {
            if (_existingToken != null)
                _existingToken.CheckExpiry();

            // ReleasedAt is cleared after ReleasedTimeoutMs (two minutes), which moves the ticket
            // back into the group Flush serves first.
            if (_lastReplaceTime.HasValue &&
                DateExtension.IsTimeExpired(DateTime.UtcNow, _lastReplaceTime.Value, ReleasedTimeoutMs, true))
                _lastReplaceTime = null;
        }
    }

    public void Dispose()
    {
        lock (_videoSynchronizationSource.syncRoot)
        {
            _disposed = true;
            _evt.Set();

            if (_existingToken != null)
            {
                // Disposing the lease runs OnTokenDisposed on this thread, which re-enters the
                // same lock and records the lease's data time.
                _existingToken.Dispose();
                _existingToken = null;
            }

            OnDisposed();
        }
    }

    private void OnDisposed() 
        => isDisposed?.Invoke();

    private void OnTokenDisposed()
    {
        lock (_videoSynchronizationSource.syncRoot)
        {
            if (_existingToken != null)
            {
                // If a lease ends with the same data time as the one before it, it made no
                // progress, so the release time is stamped. A first lease never stamps, because
                // _lastDataDateTime is still empty.
                if (_lastDataDateTime.HasValue && _lastDataDateTime == _existingToken.LastDataDateTime)
                    _lastReplaceTime = DateTime.UtcNow;

                if (_existingToken.LastDataDateTime.HasValue)
                    _lastDataDateTime = _existingToken.LastDataDateTime;
            }

            _existingToken = null;
            // Resetting the event makes the next BeginScope block until Flush signals again.
            _evt.Reset();
        }
    }
}

internal class SyncCoordinator : ITimeConverter, IFlushable
{
    private static readonly object InstancesSync = new object();
    private static readonly Dictionary<Guid, SyncCoordinator> Instances = new Dictionary<Guid, SyncCoordinator>();

    private readonly object _sync = new object();
    private readonly List<SyncTicket> _syncItems = new List<SyncTicket>();

    public object syncRoot => _sync;

    public static SyncCoordinator GetInstance(Guid serverId, Guid channelId)
    {
        lock (InstancesSync)
        {
            SyncCoordinator coordinator;
            // The key is only serverId, so every channel passing the same serverId shares one
            // coordinator and one budget.
            if (!Instances.TryGetValue(serverId, out coordinator))
            {
                coordinator = new SyncCoordinator();
                Instances.Add(serverId, coordinator);
            }

            return coordinator;
        }
    }

    public IScopeFactory ToArchiveTime(double cost)
    {
        lock (_sync)
        {
            var r = new SyncTicket(cost, this);
            // The ticket's dispose event takes it out of the list, so Flush stops considering it.
            r.isDisposed += () => OnSourceTokenDisposed(r);
            _syncItems.Add(r);

            return r;
        }
    }

    private void OnSourceTokenDisposed(SyncTicket ticket)
    {
        lock (_sync)
        {
            _syncItems.Remove(ticket);
        }
    }

    public void Flush()
    {
        lock (_sync)
        {
            double s;

            foreach (var sync in _syncItems)
                sync.Refresh();

            s = _syncItems.Where(sync => sync.IsLeased).Sum(sync => sync.Duration);

            var bad = _syncItems.Where(sync => !sync.IsLeased && !sync.ReleasedAt.HasValue).ToList();

            // Unstamped tickets are served first, oldest LastDataDateTime first, with empty values
            // at the head. Stamped tickets get the remaining budget afterwards, longest released
            // first.
            bad.Sort(Comparison_LastDataDateTime);

            RunSyncingItems(bad, ref s);

            var good = _syncItems.Where(sync => !sync.IsLeased && sync.ReleasedAt.HasValue).ToList();

            good.Sort(Comparison_ReleasedAt);

            RunSyncingItems(good, ref s);
        }
    }

    private static void RunSyncingItems(IEnumerable<SyncTicket> items, ref double s)
    {
        foreach (var sync in items)
        {
            // Example: with s = 0.5 and durations 0.3, 0.4 and 0.1, the first is signaled (0.8),
            // the second skipped (1.2) and the third signaled (0.9). With s = 0, a ticket of 1.5
            // is still signaled, so when nothing is held the first candidate can start.
            if (Math.Abs(s) < 0.001 || s + sync.Duration < 1.0)
            {
                sync.Signal();
                s += sync.Duration;
            }
        }
    }

    private static int Comparison_LastDataDateTime(SyncTicket a, SyncTicket b)
    {
        // Empty values sort before any set value.
        if (!a.LastDataDateTime.HasValue)
            return !b.LastDataDateTime.HasValue ? 0 : -1;

        if (!b.LastDataDateTime.HasValue)
            return 1;

        return a.LastDataDateTime.Value.CompareTo(b.LastDataDateTime.Value);
    }

    private static int Comparison_ReleasedAt(SyncTicket a, SyncTicket b)
    {
        if (!a.ReleasedAt.HasValue)
            return !b.ReleasedAt.HasValue ? 0 : -1;

        if (!b.ReleasedAt.HasValue)
            return 1;

        return a.ReleasedAt.Value.CompareTo(b.ReleasedAt.Value);
    }
}
