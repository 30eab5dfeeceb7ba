using System;
using System.Threading;

/// <summary>
/// Tells whether an application is running by the named mutex it holds while it runs: the
/// decoding server ("DecodingServerAppMutex"), the embedded server and the client applications.
/// </summary>
internal static class AppMutexChecker
{
    public static bool IsAppRunning(string mutexName)
    {
        try
        {
            Mutex mutex;
            if (!Mutex.TryOpenExisting(mutexName, out mutex))
                return false;
            mutex.Dispose();
            return true;
        }
        catch (UnauthorizedAccessException)
        {
            // The mutex exists, but belongs to a process of another user.
            return true;
        }
    }
}
