using System;
using System.Diagnostics;

/// <summary>
/// Error log of this library: writes to the trace listeners of the process.
/// </summary>
internal static partial class ErrorLog
{
    public static void DumpMessage(Exception ex, string message)
    {
        Trace.TraceError("{0}{1}{2}", message, Environment.NewLine, ex);
    }
}
