/*
 * A single lease held by a SyncTicket. It records the end time of the data handled under it and
 * flags itself expired once IsTimeExpired, given its cost as the timeout from CreatedAt, says so.
 * Disposing only raises isDisposed, which the subscribing ticket uses to free its slot.
 */
using System;

internal class SyncLease : IDisposable, IScopedTimeRange
{
    private readonly double _cost;
    private readonly object _sync = new object();
    private DateTime? _lastDataDateTime;
    private bool _expired;
    
    public event Action isDisposed;
    public readonly DateTime CreatedAt = DateTime.UtcNow;

    public bool Expired
    {
        get
        {
            lock (_sync)
                return _expired;
        }
    }

    public DateTime? LastDataDateTime
    {
        get
        {
            lock (_sync)
                return _lastDataDateTime;
        }
    }

    public SyncLease(double cost)
    {
        _cost = cost;
    }

    public void CheckExpiry()
    {
        lock (_sync)
        {
            // Once set, _expired is never cleared.
            if (DateExtension.IsTimeExpired(DateTime.UtcNow, CreatedAt, _cost, true))
                _expired = true;
        }
    }

    public void SetEndTime(DateTime? endTime)
    {
        lock (_sync)
        {
            _lastDataDateTime = endTime;
            CheckExpiry();
        }
    }

    public void Dispose()
    {
        OnDisposed();
    }

    private void OnDisposed()
    {
        isDisposed?.Invoke();
    }
}
