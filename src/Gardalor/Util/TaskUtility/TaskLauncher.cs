using System;
using System.Threading.Tasks;

namespace Gardalor.Util.TaskUtility
{
    /// <summary>
    /// Starts work on the thread pool from code that does not wait for it (timers, events): an exception of the
    /// work is written to the server's log with the caller's message instead of being lost. Long work gets a
    /// thread of its own.
    /// </summary>
    public static class TaskLauncher
    {
        public static Task LaunchTask(Func<Task> taskFunc, string errorMessage)
        {
            return Task.Run(taskFunc).ContinueWith(
                task => LogFault(task, errorMessage));
        }

        public static Task<T> RunLongRunningTaskAsync<T>(Func<T> func)
        {
            return Task.Factory.StartNew(func, TaskCreationOptions.LongRunning);
        }

        public static Task RunLongRunningTaskAsync(Action action, string errorMessage)
        {
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning).ContinueWith(
                task => LogFault(task, errorMessage));
        }

        /// <summary>Runs the asynchronous work on the thread pool and waits for its result (a caller that cannot wait asynchronously).</summary>
        public static T RunTaskSynchronously<T>(Func<Task<T>> taskFunc)
        {
            return Task.Run(taskFunc).GetAwaiter().GetResult();
        }

        private static void LogFault(Task task, string errorMessage)
        {
            if (task.IsFaulted)
                LoggerFactory.LogException(task.Exception, errorMessage);
        }
    }
}
