using System.Threading.Tasks;

namespace Gardalor.Util.TaskUtility
{
    /// <summary>
    /// Waiting on an answer that may not come (WebSocketConnection's commands).
    /// </summary>
    public static class TaskCompletionSourceExtensions
    {
        /// <summary>The source's result, or a TaskCanceledException once <paramref name="timeoutMs"/> ms have passed
        /// without one.</summary>
        public static async Task<T> WaitAsync<T>(this TaskCompletionSource<T> source, int timeoutMs)
        {
            if (await Task.WhenAny(source.Task, Task.Delay(timeoutMs)) != source.Task)
                throw new TaskCanceledException();
            return await source.Task;
        }
    }
}
