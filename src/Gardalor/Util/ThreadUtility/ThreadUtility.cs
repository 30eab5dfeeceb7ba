using System.Threading;

namespace Gardalor.Util.ThreadUtility
{
    /// <summary>
    /// Thread settings for the archive's background work (database backups and restores).
    /// </summary>
    public static class ThreadUtility
    {
        /// <summary>
        /// Lowers the calling thread's priority, so that long background work gives way to recording and playback.
        /// </summary>
        public static void EnterBackgroundProcessingMode()
        {
            Thread.CurrentThread.Priority = ThreadPriority.Lowest;
        }
    }
}
