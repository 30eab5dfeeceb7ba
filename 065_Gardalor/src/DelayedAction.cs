using System;
using System.Threading;

/// <summary>
/// Runs an action once, a given time after Start, on a timer thread, unless Stop comes first. The name tells the
/// action apart in the log when it fails.
/// </summary>
public class DelayedAction
{
    private readonly string _name;
    private readonly Action _action;
    private readonly object _syncRoot = new object();
    private Timer _timer;
    private object _pending;

    public DelayedAction(string name, Action action)
    {
        if (action == null)
            throw new ArgumentNullException(nameof(action));
        _name = name;
        _action = action;
    }

    public void Start(int delayMs)
    {
        lock (_syncRoot)
        {
            _timer?.Dispose();
            _pending = new object();
            _timer = new Timer(Fire, _pending, delayMs, Timeout.Infinite);
        }
    }

    public void Stop()
    {
        lock (_syncRoot)
        {
            _timer?.Dispose();
            _timer = null;
            _pending = null;
        }
    }

    /// <summary>Runs the pending action now, in place of its timer; nothing when none is pending.</summary>
    public void DelayedExecRightNow()
    {
        object pending;
        lock (_syncRoot)
            pending = _pending;
        if (pending != null)
            Fire(pending);
    }

    private void Fire(object state)
    {
        lock (_syncRoot)
        {
            // A Stop (or a new Start) after the timer came due but before this ran drops this run.
            if (!ReferenceEquals(state, _pending))
                return;
            _timer.Dispose();
            _timer = null;
            _pending = null;
        }

        try
        {
            _action();
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, _name);
        }
    }
}
