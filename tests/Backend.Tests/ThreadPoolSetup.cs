using System.Runtime.CompilerServices;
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
    // and collector loops; Mono's pool adds threads slowly, so a later test's requests could starve and the run hang
    // (seen in full runs under load). The pool starts with enough threads for the suite.
    internal static class ThreadPoolSetup
    {
        [ModuleInitializer]
        internal static void Initialize()
        {
            ThreadPool.SetMinThreads(128, 128);
        }
    }
}
