using System.Threading;

namespace IxviRo.Common
{
    /// <summary>
    /// A named background thread running a ThreadWorkFunc; InterruptAndStop cancels the worker's token
    /// and interrupts a blocking wait, Join waits for the worker to return.
    /// </summary>
    internal class ThreadWrapper
    {
        private readonly Thread _thread;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        private ThreadWrapper(ThreadWorkFunc workFunc, string name, int maxStackSize)
        {
            ThreadArgs threadArgs = new ThreadArgs(_cancellation.Token);
            _thread = new Thread(() => workFunc(threadArgs), maxStackSize) { Name = name, IsBackground = true };
        }

        public static ThreadWrapper Run(ThreadWorkFunc workFunc, string name, int maxStackSize)
        {
            ThreadWrapper wrapper = new ThreadWrapper(workFunc, name, maxStackSize);
            wrapper._thread.Start();
            return wrapper;
        }

        public void InterruptAndStop()
        {
            _cancellation.Cancel();
            _thread.Interrupt();
        }

        public bool Join(int millisecondsTimeout)
        {
            return _thread.Join(millisecondsTimeout);
        }
    }
}
