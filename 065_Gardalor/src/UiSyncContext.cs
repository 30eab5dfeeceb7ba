using System.Collections.Concurrent;
using System.Threading;

/// <summary>
/// A thread of its own that runs the work posted to it one item after another, in the order posted (the client's
/// embedded dispatcher: the info channels send their subscriptions through it).
/// </summary>
public class UiSyncContext
{
    private readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue =
        new BlockingCollection<(SendOrPostCallback Callback, object State)>();
    private Thread _thread;

    public void Start()
    {
        if (_thread != null)
            return;
        _thread = new Thread(Run) { Name = "UiSyncContext", IsBackground = true };
        _thread.Start();
    }

    public void Post(SendOrPostCallback callback, object state)
    {
        _queue.Add((callback, state));
    }

    private void Run()
    {
        foreach (var item in _queue.GetConsumingEnumerable())
        {
            try
            {
                item.Callback(item.State);
            }
            catch (System.Exception ex)
            {
                ErrorLogger.Error(ex);
            }
        }
    }
}

/// <summary>Makes the sync contexts the client's parts post their work to.</summary>
public class UiContextProvider
{
    public UiSyncContext CreateSyncContext()
    {
        return new UiSyncContext();
    }
}
