using System;
using System.Diagnostics;

namespace Gardalor.Util
{
    public static class ExceptionLogExtensions
    {
        /// <summary>
        /// Writes the message and the exception to the error trace.
        /// </summary>
        public static void ErrorLog(this Exception ex, string message)
        {
            Trace.TraceError("{0}: {1}", message, ex);
        }
    }
}
