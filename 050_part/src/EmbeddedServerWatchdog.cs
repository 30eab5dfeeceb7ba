/*
 * Creates a local frame provider through the ServerLauncher resolved in Construct, so Construct
 * must run before Run. Run then blocks the calling thread, polling two named mutexes every five
 * seconds. It ends the application with exit code 0 as soon as the global embedded-server mutex
 * exists, or when the client mutex is absent. Release cancels the polling loop and disposes the
 * provider.
 */
using System;
using System.Threading;
using Gardalor.Util;
using Gardalor.RealTimeFrameProviding;

class EmbeddedServerWatchdog : IChannelEvents
{
    private IFrameProvider serverInstance;
    private ServerLauncher serverLauncher;
    /// <summary>
    /// Shared by Release and the polling loop. Once cancelled it is never reset, so the watchdog
    /// cannot be restarted.
    /// </summary>
    private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();
    private const Int32 CheckIntervalMs = 5000;
    private const string AppMutexName = "Global\\DecodingServerEmbeddedMutex";
    private const string AppClientMutexName = "DecodingClientAppMutex";

    public void Construct(IServiceLocator serviceContainer)
    {
        this.serverLauncher = serviceContainer.Resolve<ServerLauncher>();
    }

    public void Run(ApplicationTerminator appTerminator)
    {
        this.serverInstance = this.serverLauncher.CreateLocalProvider();
        this.WatchForShutdown(appTerminator);
    }

    public void Release()
    {
        this.cancellationSource.Cancel();
        // The null-conditional covers Release being called before Run has created the provider.
        this.serverInstance?.Dispose();
    }

    private void WatchForShutdown(ApplicationTerminator appTerminator)
    {
        // Cancellation is checked only between sleeps, so after Release the loop can run for up to
        // CheckIntervalMs (5000 ms) more.
        while (!this.cancellationSource.Token.IsCancellationRequested)
        {
            // Если запустился внутренний сервер, то закрываем данный
            if (AppMutexChecker.IsAppRunning(AppMutexName))
            {
                // The embedded-server check runs first, so when both conditions hold, this reason
                // is the one reported.
                appTerminator.Terminate(0, "Reason to stop decoding server - we find build-in decoding server.");

                return;
            }

            // Если нет запущеных клиентов, то автоматически останавливаем сервер
            if (!AppMutexChecker.IsAppRunning(AppClientMutexName))
            {
                appTerminator.Terminate(0, "Reason to stop decoding server - there no active clients apps.");

                return;
            }

            Thread.Sleep(CheckIntervalMs);
        }
    }
}
