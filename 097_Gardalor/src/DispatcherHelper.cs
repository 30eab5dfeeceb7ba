using System.Threading;
using System.Windows.Threading;

/// <summary>
/// Lets a thread that waits run the work queued to its dispatcher (a UI thread's stop handlers).
/// </summary>
internal static class DispatcherHelper
{
    /// <summary>
    /// Runs what is queued to the current thread's dispatcher at a priority above Background and
    /// returns; a thread with no dispatcher has nothing queued, so it returns at once.
    /// </summary>
    public static void DoEvents()
    {
        var dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        if (dispatcher == null)
            return;
        var frame = new DispatcherFrame();
        dispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
        Dispatcher.PushFrame(frame);
    }

    private static object ExitFrame(object frame)
    {
        ((DispatcherFrame)frame).Continue = false;
        return null;
    }
}
