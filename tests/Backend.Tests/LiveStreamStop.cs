using System;
using System.Linq;
using System.Threading;

namespace Backend.Tests
{
    // A live stream (CameraStreamBase, not archive) stops its worker on a long-running task of its own and raises
    // Stopped at that task's end (after up to 16 s of joins). A test that stops one waits for it here, so that no
    // stop task outlives the test: under Mono the runner's AppDomain.Unload hangs for good on one still running.
    internal static class LiveStreamStop
    {
        // Runs the stop (the stream's Dispose or StopSessionInternal, or the camera service's StopStream/Release that
        // disposes it) and waits until each stream given has raised Stopped and the thread that raised it has ended.
        // A null stream (one never started) is passed over.
        public static void Await(Action stop, params CameraStreamBase[] streams)
        {
            var live = streams.Where(s => s != null).Distinct().ToArray();
            var stopped = live.Select(s => new ManualResetEventSlim()).ToArray();
            var stopThreads = new Thread[live.Length];
            var handlers = new EventHandler[live.Length];
            for (int i = 0; i < live.Length; i++)
            {
                int n = i;
                handlers[n] = (sender, args) =>
                {
                    stopThreads[n] = Thread.CurrentThread;
                    stopped[n].Set();
                };
                live[n].Stopped += handlers[n];
            }
            try
            {
                stop();
            }
            finally
            {
                for (int i = 0; i < live.Length; i++)
                {
                    // The stop task runs on a thread of its own, which ends as soon as the task does.
                    if (stopped[i].Wait(20000) && stopThreads[i] != Thread.CurrentThread)
                        stopThreads[i].Join(5000);
                    live[i].Stopped -= handlers[i];
                }
            }
        }
    }
}
