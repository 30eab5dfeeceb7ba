/*
 * Supplies threads that own a WPF dispatcher, through overrides of three DispatcherThreadBase
 * hooks. InitializeDispatcher must run before RunMessageLoop or ShutdownThread, since Dispatcher
 * stays null until it does.
 */
using System.Windows.Threading;
using JetBrains.Annotations;

internal class DispatcherThreadFactory : IDispatcherThreadFactory
{
    public IDispatcherOwner CreateDispatcherThread()
    {
        return new DispatcherThread();
    }
}

internal class DispatcherThread : DispatcherThreadBase
{
    [CanBeNull] private Dispatcher _dispatcher;

    [CanBeNull] 
    public Dispatcher Dispatcher 
    {
        get {return _dispatcher; }
        private set {_dispatcher = value; }
    }

    protected override void InitializeDispatcher()
    {
        SyncContext = new DispatcherSynchronizationContext();
        System.Threading.SynchronizationContext.SetSynchronizationContext(SyncContext);
        // CurrentDispatcher creates or fetches the dispatcher of the calling thread, so this must
        // run on the same thread that later calls RunMessageLoop.
        Dispatcher = Dispatcher.CurrentDispatcher;
    }

    protected override void RunMessageLoop()
    {
        Dispatcher.Run();
    }

    protected override void ShutdownThread()
    {
        Dispatcher.InvokeShutdown();
    }
}
