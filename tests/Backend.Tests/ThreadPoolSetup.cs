using System.Runtime.CompilerServices;
using System.Collections;
using System.Reflection;
using System.Threading;

namespace System.Runtime.CompilerServices
{
    // The attribute the C# compiler looks for (net48 does not have it).
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Backend.Tests
{
    // The whole suite runs in one process, where the servers of many tests keep pool threads waiting in their listener
    // and collector loops; Mono's pool adds threads slowly, so under load a later test's requests could starve and the
    // run hang. The pool starts with enough threads for the suite. The servers of the suite's tests all answer on one
    // port (8080), and the process's clients share its connections: a request that an earlier test's poller or stream
    // still holds open can keep later tests' requests waiting for one of the two connections a host:port gets by default
    // until they time out (whether it does hangs on the order of the classes, which xunit draws anew each run), so the
    // process may open as many as its tests need.
    internal static class ThreadPoolSetup
    {
        private static Timer versionReset;

        [ModuleInitializer]
        internal static void Initialize()
        {
            ThreadPool.SetMinThreads(128, 128);
            System.Net.ServicePointManager.DefaultConnectionLimit = 512;
            // Mono's web client keeps the HTTP version a host:port last answered with (its ServicePoint, kept until it has
            // been idle for 100 s) and asks with HTTP/1.0 after a 1.0 answer. Many stand-in cameras answer HTTP/1.0 and the
            // tests' listeners take ports the system hands out anew, so a later test's camera on a reused port would get
            // an HTTP/1.0 request. A shorter idle time races the runtime's own clean-up against a driver's next poll;
            // instead every point forgets a 1.0 answer within 100 ms, also one whose earlier connection is still open
            // (a stopped stream's socket can stay open for a while), as a driver's first request to any camera is 1.1.
            var points = typeof(System.Net.ServicePointManager).GetField("servicePoints", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null) as IDictionary;
            var setVersion = typeof(System.Net.ServicePoint).GetMethod("SetVersion", BindingFlags.NonPublic | BindingFlags.Instance);
            if (points != null && setVersion != null)
                versionReset = new Timer(_ =>
                {
                    foreach (System.Net.ServicePoint point in new ArrayList(points.Values))
                    {
                        if (point.ProtocolVersion == System.Net.HttpVersion.Version10)
                            setVersion.Invoke(point, new object[] { null });
                    }
                }, null, 100, 100);
            // Device streams are stopped with Thread.Abort, and 081's RTSP logs (Logger, RtspLogger) are made on first use
            // by a Lazy that keeps the exception it met: a stream aborted while it made them would leave every later RTSP
            // log call of the process throwing that abort (in whichever device classes xunit's order puts after it). The
            // logs are made before any test.
            Logger.WriteDebug("Tests start");
            Logger.Warning("Tests start");
            RtspLogger.LogDebug("Tests start");
            RtspLogger.LogException(null, "Tests start");
        }
    }
}
