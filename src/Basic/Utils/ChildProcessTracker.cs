using System;

namespace Basic.Utils
{
    /// <summary>
    /// Keeps the processes the server starts in a Windows job object. Only its limit flags type is here: the
    /// job-object structures (Basic/JobLimitsInfo.cs and its other versions) give their LimitFlags field the type
    /// ChildProcessTracker.JOB_OBJECT_LIMIT; no line names a flag or calls the tracker itself.
    /// </summary>
    public static class ChildProcessTracker
    {
        /// <summary>
        /// The job object's limit flags; 32 bits wide, as the native structure's LimitFlags field.
        /// </summary>
        [Flags]
        public enum JOB_OBJECT_LIMIT : uint
        {
        }
    }
}
