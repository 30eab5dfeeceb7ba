using System;
using System.Threading;
using Gardalor;

/// <summary>
/// What the server starts its multicast sender through (ServerHost: ((IMulticastStartable)sender).Start()).
/// </summary>
public interface IMulticastStartable
{
    void Start();
}

/// <summary>
/// A named worker of the server (the multicast server, each multicast sender, a push agent): once started, its
/// thread repeats RefreshChannels until it is stopped. A pass that throws is logged and ends the worker; the
/// stopped handlers run whenever the thread ends, so a caller that stops a worker on purpose removes its
/// handler first. AgentCompleted tells that the thread ended by an error (not asked to stop), AgentDestroy that the
/// worker was stopped (raised on the stopping thread once the worker's thread is done).
/// </summary>
public abstract class AgentBase : IMulticastStartable, IFrameLog
{
    private readonly string _name;
    private readonly int _maxStackSize;
    private readonly bool _isBackground;
    private readonly object _syncRoot = new object();
    private Thread _thread;
    private volatile bool _stopRequested;
    private EventHandler _stopped;

    protected readonly IMcLogger Logger;

    public event EventHandler AgentCompleted;

    public event EventHandler AgentDestroy;

    protected AgentBase(string name, bool isBackground)
        : this(name, 0, isBackground)
    {
    }

    /// <summary>maxStackSize 0 gives the thread the default stack size.</summary>
    protected AgentBase(string name, int maxStackSize, bool isBackground)
    {
        _name = name;
        _maxStackSize = maxStackSize;
        _isBackground = isBackground;
        Logger = LoggerFactory.GetLogger(GetType().Name);
    }

    public string GetAgentName()
    {
        return _name;
    }

    /// <summary>The worker's lines in the error reports: its name before the message.</summary>
    public string GetFormattedLogStr(string info)
    {
        return string.Format("[{0}] {1}", _name, info);
    }

    IMcLogger IFrameLog.LoggerInstance
    {
        get { return Logger; }
    }

    /// <summary>True from the start until a stop is asked for or the thread ends.</summary>
    public bool IsRunning()
    {
        lock (_syncRoot)
            return _thread != null && _thread.IsAlive && !_stopRequested;
    }

    public void AddStoppedHandler(EventHandler handler)
    {
        lock (_syncRoot)
            _stopped += handler;
    }

    public void RemoveStoppedHandler(EventHandler handler)
    {
        lock (_syncRoot)
            _stopped -= handler;
    }

    public virtual void Start()
    {
        OnStart();
    }

    public virtual void Stop()
    {
        OnStop();
    }

    public void Restart()
    {
        Stop();
        Start();
    }

    /// <summary>Starts the thread; does nothing while it runs.</summary>
    public virtual void OnStart()
    {
        lock (_syncRoot)
        {
            if (_thread != null && _thread.IsAlive)
                return;
            _stopRequested = false;
            _thread = new Thread(Run, _maxStackSize) { Name = _name, IsBackground = _isBackground };
            _thread.Start();
        }
    }

    /// <summary>Asks the thread to stop and waits for its current pass to end.</summary>
    public virtual void OnStop()
    {
        Thread thread;
        lock (_syncRoot)
        {
            _stopRequested = true;
            thread = _thread;
        }
        if (thread != null && thread != Thread.CurrentThread)
            thread.Join();
        var destroyed = AgentDestroy;
        if (destroyed != null)
            destroyed(this, EventArgs.Empty);
    }

    /// <summary>One pass of the worker's job.</summary>
    protected abstract void RefreshChannels();

    private void Run()
    {
        var failed = false;
        try
        {
            while (!_stopRequested)
                RefreshChannels();
        }
        catch (Exception e)
        {
            Logger.LogException(e, _name);
            failed = !_stopRequested;
        }
        finally
        {
            EventHandler stopped;
            lock (_syncRoot)
            {
                _stopRequested = true;
                stopped = _stopped;
            }
            if (stopped != null)
                stopped(this, EventArgs.Empty);
            var completed = AgentCompleted;
            if (failed && completed != null)
                completed(this, EventArgs.Empty);
        }
    }
}
