/*
 * Creates a service host from the catalog saved in Construct, so Construct must run before Run,
 * then blocks Run in a five-second polling loop over two named mutexes until one check stops the
 * service or Release cancels the token.
 */
using Gardalor.Util;
using System;
using System.Threading;

// Останавливает сервер декодирования, если запущен встроенный сервер декодирования или нет активных клиентских приложений.
internal class DecodingServerWatchdog : WorkerBase
{
    private IServiceHost mServiceHost;
    private IServiceCatalog mServiceCatalog;
    private readonly CancellationTokenSource mCancellationTokenSource = new CancellationTokenSource();
    private const int StopIfNoClientsCheckPeriodInMillisecond = 5000;

    public void Construct(IServiceBuilder a)
    {
        mServiceCatalog = a.GetService<IServiceCatalog>();
    }

    public void Run(IWorkerContext a)
    {
        mServiceHost = mServiceCatalog.CreateHost();
        this.WaitUntilFinished(a);
    }

    public void Release()
    {
        this.mCancellationTokenSource.Cancel();
        ((IDisposable)this.mServiceHost)?.Dispose();
    }

    private void WaitUntilFinished(IWorkerContext a)
    {
        while (!this.mCancellationTokenSource.Token.IsCancellationRequested)
        {
            // Checked first, so an embedded server stops this one even while client applications
            // are running.
            if (AppMutexChecker.IsAppRunning("Global\\DecodingServerEmbeddedMutex"))
            {
                a.StopService(0, "Причина остановки сервера декодирования - обнаружение встроенного сервера декодирования.");
                break;
            }

            // Unlike the embedded mutex, this name has no Global prefix, so it is looked up in the
            // session-local namespace.
            if (!AppMutexChecker.IsAppRunning("DecodingClientAppMutex"))
            {
                a.StopService(0, "Причина остановки сервера декодирования - нет активных клиентских приложений.");
                break;
            }

            // Cancellation is seen only between sleeps, so after Release the loop may keep running
            // for up to five seconds.
            Thread.Sleep(StopIfNoClientsCheckPeriodInMillisecond);
        }
    }
}
