/*
 * Main runs the watchdog host only if this process newly created the named mutex, and keeps the
 * mutex until the host's exit action disposes it.
 */
using System;
using System.Threading;

internal class SingleInstanceBootstrap
{
    private static void Main()
    {
        Mutex appMutex;
        if (!AcquireExclusiveMutexWithIdentity(out appMutex))
            return;

        var runner = ApplicationHost.Create<ConfigRegistrationModule>(new DecodingServerWatchdog());
        runner.SetExitAction(new Action(() => appMutex.Dispose()));
        runner.Run();
    }

    private static bool AcquireExclusiveMutexWithIdentity(out Mutex appMutex)
    {
        appMutex = null;
        try
        {
            // Initial ownership is requested; createdNew is false when the name already exists, so
            // a second instance returns.
            appMutex = new Mutex(true, "DecodingServerAppMutex", out var createdNew);
            if (createdNew)
                return true;
        }
        catch (WaitHandleCannotBeOpenedException)
        {
        }

        return false;
    }
}
