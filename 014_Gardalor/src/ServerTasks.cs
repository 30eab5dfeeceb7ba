using System;
using System.Threading;
using System.Windows.Threading;

/// <summary>
/// Makes the server's repeating tasks. The dispatcher priority its callers name has no meaning for
/// these tasks (they tick on the thread pool, not on a dispatcher) and is not used.
/// </summary>
public class ScheduledTaskFactory
{
    /// <summary>A task that ticks every interval from now on.</summary>
    public ConfigSnapshot Schedule(TimeSpan interval, DispatcherPriority priority, EventHandler handler, object ownerContext)
    {
        var task = new ConfigSnapshot(interval, handler, ownerContext);
        task.Start();
        return task;
    }

    /// <summary>A task that ticks every interval once it is started.</summary>
    public ConfigSnapshot AddTask(TimeSpan interval, DispatcherPriority priority, EventHandler handler, object ownerContext)
    {
        return new ConfigSnapshot(interval, handler, ownerContext);
    }
}

/// <summary>
/// The scheduler of the server's repeating tasks under the names the server's diagnostics start them by:
/// StartRepeatedAction ticks from now on, RegisterRepeatedTask once started.
/// </summary>
public class DiagnosticsState : ScheduledTaskFactory
{
    public ConfigSnapshot StartRepeatedAction(TimeSpan interval, DispatcherPriority priority, EventHandler handler, object ownerContext)
    {
        return Schedule(interval, priority, handler, ownerContext);
    }

    public ConfigSnapshot RegisterRepeatedTask(TimeSpan interval, DispatcherPriority priority, EventHandler handler, object ownerContext)
    {
        return AddTask(interval, priority, handler, ownerContext);
    }
}

/// <summary>
/// A repeating task of the server: once started, its handler runs every interval with the task as
/// sender until it is stopped. The tasks of one owner context tick one at a time (as on one
/// dispatcher), and a task whose owner context has been stopped ticks no more. A failing tick is
/// logged and the task goes on.
/// </summary>
public class RefreshableComponent
{
    private readonly TimeSpan _interval;
    private readonly EventHandler _handler;
    private readonly object _ownerContext;
    private readonly object _syncRoot = new object();
    private Timer _timer;

    public RefreshableComponent(TimeSpan interval, EventHandler handler, object ownerContext)
    {
        if (handler == null)
            throw new ArgumentNullException("handler");
        _interval = interval;
        _handler = handler;
        _ownerContext = ownerContext;
    }

    /// <summary>Does nothing while the task runs.</summary>
    public void Start()
    {
        lock (_syncRoot)
        {
            if (_timer == null)
                _timer = new Timer(OnTimer, null, _interval, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>Safe to call repeatedly; a tick under way finishes.</summary>
    public void Stop()
    {
        lock (_syncRoot)
        {
            if (_timer == null)
                return;
            _timer.Dispose();
            _timer = null;
        }
    }

    private void OnTimer(object state)
    {
        lock (_ownerContext ?? _syncRoot)
        {
            var scope = _ownerContext as ScopeHandle;
            if (scope != null && scope.IsStopped)
            {
                Stop();
                return;
            }
            lock (_syncRoot)
            {
                if (_timer == null)
                    return;
            }
            try
            {
                _handler(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                LoggerFactory.LogException(e, "");
            }
        }
        lock (_syncRoot)
        {
            if (_timer != null)
                _timer.Change(_interval, Timeout.InfiniteTimeSpan);
        }
    }
}

/// <summary>A repeating task the scheduler hands out; releasing it stops it.</summary>
public class ConfigSnapshot : RefreshableComponent
{
    public ConfigSnapshot(TimeSpan interval, EventHandler handler, object ownerContext) : base(interval, handler, ownerContext)
    {
    }

    public void Release()
    {
        Stop();
    }
}

/// <summary>Hands out the contexts the server's repeating tasks are owned by.</summary>
public class ContextScope
{
    public ScopeHandle GetHandle()
    {
        return new ScopeHandle();
    }
}

/// <summary>
/// The context a set of the server's repeating tasks is owned by: they tick one at a time, and once
/// it is stopped they tick no more. Completed once the server's start has set its tasks up.
/// </summary>
public class ScopeHandle
{
    private volatile bool _isCompleted;
    private volatile bool _isStopped;

    public bool IsCompleted
    {
        get { return _isCompleted; }
    }

    public bool IsStopped
    {
        get { return _isStopped; }
    }

    public void Complete()
    {
        _isCompleted = true;
    }

    public void Stop()
    {
        _isStopped = true;
    }
}
