/*
 * Keeps the decoding server process available for this client and exposes the video distributor
 * that serves it. The constructor checks its dependencies, builds a VideoDistributorFactory and
 * starts two background activities that share one cancellation source. The first is a thread-pool
 * task that opens the named client mutex. The second is a background thread that, every Timeout
 * milliseconds, launches the server executable when neither server mutex is reported running.
 * Dispose disposes the factory, cancels both activities and closes the client mutex, and
 * GetDecodingServer returns that same factory instance on every call.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

internal sealed class DecodingServerWatcher : IDisposable, IService, IDecodingServerPresence
{
    public DecodingServerWatcher(
        PlatformServicesProvider platformServicesProvider, 
        VideoRenderParams videoRenderParams,
        IDecoderFactory decodersFactory,
        IChannelsConfigReader channelsConfigReader)
    {
        if (platformServicesProvider == null)
            throw new ArgumentNullException(nameof(platformServicesProvider));
        if (videoRenderParams == null)
            throw new ArgumentNullException(nameof(videoRenderParams));
        if (decodersFactory == null)
            throw new ArgumentNullException(nameof(decodersFactory));
        if (channelsConfigReader == null)
            throw new ArgumentNullException(nameof(channelsConfigReader));

        _platformServicesProvider = platformServicesProvider;
        _videoDistributorFactory = new VideoDistributorFactory(videoRenderParams, decodersFactory, channelsConfigReader);

        // Runs on the thread pool so the constructor does not wait; the returned task is not
        // stored, which is why WaitServerOpeningMutexAsync catches and logs every exception
        // itself.
        Task.Run(() => TryStartWaitingForDecodinfServerMutexExisting());

        StartWatchingForDecodingServerPresence();
    }

    public void Dispose()
    {
        _videoDistributorFactory.Dispose();
        //останавливам отлавливание ожидания включения сервера, колдбэк безопасен для
        //обработки после этого оператора
        _waitingForServerCancellationTokenSource.Cancel();
        try
        {
            // Null-conditional because the waiting task may not have stored a mutex yet when
            // Dispose runs.
            _clientAppMutex?.Dispose();
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Ошибка при закрытии мютекса клиентского приложения, которое использует сервер декодирования");
        }
    }

    public IDecodingServer GetDecodingServer()
    {
        return _videoDistributorFactory;
    }

    private void StartWatchingForDecodingServerPresence()
    {
        // A background thread does not keep the process alive at exit, and below-normal priority
        // keeps the polling from competing with other work.
        new Thread(WatchForPresenceDecodingServerLoop)
        {
            IsBackground = true,
            Name = "WatchForPresenceDecodingServerLoop",
            Priority = ThreadPriority.BelowNormal,
        }.Start();
    }

    private void WatchForPresenceDecodingServerLoop()
    {
        try
        {
            while (!_waitingForServerCancellationTokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    // Both the application mutex and the global embedded mutex are checked, so a
                    // server started either way prevents a second launch; a failed check is logged
                    // and polling goes on with the next pass.
                    if (!AppMutexChecker.IsAppRunning("DecodingServerAppMutex") && !AppMutexChecker.IsAppRunning("Global\\DecodingServerEmbeddedMutex"))
                        StartAppFromListOfStandartCommunications();
                }
                catch (Exception ex)
                {
                    ErrorLogger.Error(ex, "Ошибка в отслеживании присутствия Сервера Декодирования.");
                }

                // Thread.Sleep is not tied to the token, so after cancellation the loop can take
                // up to Timeout (5000 ms) more to notice and exit.
                Thread.Sleep(Timeout);
            }
        }
        catch (OperationCanceledException)
        {
            // нормальная ситуация
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Ошибка в отслеживании присутствия Сервера Декодирования.");
        }
    }

    private void StartAppFromListOfStandartCommunications()
    {
        // The server executable is started from the binary directory with the -c argument, hidden
        // and without a window.
        ProcessStartInfo ps = new ProcessStartInfo(Path.Combine(AppPaths.GetBinaryDirectory(), DecodingServerExeName.FileName), " -c")
        {
            WindowStyle = ProcessWindowStyle.Hidden,
            CreateNoWindow = true,
            UseShellExecute = true
        };
        _platformServicesProvider.Process.StartProcess(ps);
    }

    /// <summary>
    /// Constructing a named Mutex with initiallyOwned false creates it or opens an existing one
    /// without taking ownership, so true comes back whenever that succeeds; an exception such as
    /// access denied is logged and gives false.
    /// </summary>
    private static bool WasAppRuned(out Mutex clientAppMutex)
    {
        clientAppMutex = null;
        try
        {
            clientAppMutex = new Mutex(false, "DecodingClientAppMutex");
            return true;
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Ошибка при открытии мютекса клиентского приложения, которое использует сервер декодирования.");
            return false;
        }
    }

    private async Task WaitServerOpeningMutexAsync()
    {
        try
        {
            while (!_waitingForServerCancellationTokenSource.Token.IsCancellationRequested)
            {
                if (WasAppRuned(out Mutex mutex))
                {
                    _clientAppMutex = mutex;
                    // Dispose may have cancelled between storing the mutex and this check, so the
                    // mutex is closed here in that case.
                    if (_waitingForServerCancellationTokenSource.Token.IsCancellationRequested)
                        mutex.Dispose();
                    return;
                }
                // The delay is tied to the token, so cancellation ends the wait at once with
                // OperationCanceledException, which is caught below.
                await Task
                    .Delay(Timeout, _waitingForServerCancellationTokenSource.Token)
                    .ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
            // нормальная ситуация
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Ошибка при ожидании открытия клиентского мютекса.");
        }
    }

    private Task TryStartWaitingForDecodinfServerMutexExisting()
    {
        return WaitServerOpeningMutexAsync();
    }

    private Mutex _clientAppMutex;
    /// <summary>
    /// Poll interval in milliseconds, shared by both loops.
    /// </summary>
    private const int Timeout = 5000;
    private readonly CancellationTokenSource _waitingForServerCancellationTokenSource = new CancellationTokenSource();
    private readonly PlatformServicesProvider _platformServicesProvider;
    private readonly VideoDistributorFactory _videoDistributorFactory;
}
