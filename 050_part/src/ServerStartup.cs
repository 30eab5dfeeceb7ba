/*
 * Main returns at once unless this process newly creates the named mutex, so only one server
 * instance runs at a time. Otherwise it hosts ServerServicesModule with the watchdog.
 */
using System.Threading;
using Common;
using Common.Windows;

class ServerStartup
{
    private static void Main()
    {
        if (!TryAcquireMutex(out Mutex lockMutex))
        {
            return;
        }

        ServiceHost bootstrapper = ServiceHost.Create<ServerServicesModule>(new EmbeddedServerWatchdog());
        // The mutex stays held until shutdown actions run, which keeps later instances out for
        // this host's whole lifetime.
        bootstrapper.AddShutdownAction(() => lockMutex.Dispose());

        bootstrapper.Run();
    }

    private static bool TryAcquireMutex(out Mutex mutex)
    {
        mutex = null;
        try
        {
            bool created;

            // Passing true requests initial ownership. When created is false, another process
            // already holds the name.
            mutex = new Mutex(true, "DecodingServerAppMutex", out created);
            if (created)
            {
                return true;
            }
        }
        catch (WaitHandleCannotBeOpenedException) { }

        // Reached both when the name already exists and when opening it throws
        // WaitHandleCannotBeOpenedException.
        return false;
    }
}
