using System;
using System.Threading;
using Xunit;

namespace Backend.Tests
{
    // The server (ServerHost.Run) and the standalone server (StandaloneApp, its OutOfMemoryReleaseAction) hand
    // ErrorLogger their shutdown; the log runs it on an out-of-memory error, once, and not while the program exits on
    // purpose (ErrorLogger.IsExiting).
    public class ErrorLoggerTests
    {
        [Fact]
        public void OutOfMemoryInTheLogRunsTheShutdownHandlerOnce()
        {
            var oldHandler = ErrorLogger.ShutdownHandler;
            var oldExiting = ErrorLogger.IsExiting;
            int calls = 0;
            using (var called = new ManualResetEventSlim())
            {
                try
                {
                    ErrorLogger.IsExiting = false;
                    ErrorLogger.ShutdownHandler = () => { Interlocked.Increment(ref calls); called.Set(); };
                    ErrorLogger.LogException(new InvalidOperationException("not fatal"), "test");
                    Assert.Equal(0, Volatile.Read(ref calls));
                    ErrorLogger.LogException(new OutOfMemoryException(), "test");
                    ErrorLogger.GetLogger("Unread31a").LogException(new OutOfMemoryException(), "test again");
                    Assert.True(called.Wait(5000), "the shutdown handler did not run");
                    Assert.Equal(1, Volatile.Read(ref calls));

                    called.Reset();
                    ErrorLogger.IsExiting = true;
                    ErrorLogger.ShutdownHandler = () => called.Set();
                    ErrorLogger.LogException(new OutOfMemoryException(), "while exiting");
                    Assert.False(called.IsSet);
                }
                finally
                {
                    ErrorLogger.ShutdownHandler = oldHandler;
                    ErrorLogger.IsExiting = oldExiting;
                }
            }
        }
    }
}
