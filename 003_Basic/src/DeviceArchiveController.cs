/*
 * Fetches archive fragments for a time range on a background task and reports them through a
 * callback, and stores archive playback parameters. GetFragmentsAsync runs the first request on a
 * long-running task and chains each later request as a continuation of that stored task. A locked
 * list of cancellation sources tracks requests whose work has not ended, and each request removes
 * its own source when its work ends. SetPlayParameters and GetPlayParameters share one field with
 * no locking.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Gardalor.IpDevices.Storage.Archive;
using Gardalor.RealTimeFrameProviding;

public class DeviceArchiveController : IDeviceArchiveController
{
    private ArchiveSubStreamParameters _archiveSubStreamParameters;
    private readonly CameraStreamProvider _camera;
    private Task _fragmentsGetterTask;
    /// <summary>
    /// Cancellation sources of requests whose work has not ended; the list is also the lock object
    /// that guards _fragmentsGetterTask.
    /// </summary>
    private readonly List<CancellationTokenSource> _unprocessedGetterRequests = new List<CancellationTokenSource>();

    public DeviceArchiveController(CameraStreamProvider camera)
    {
        _camera = camera;
    }

    public CancellationTokenSource GetFragmentsAsync(DateTime startTime, DateTime endTime, AsyncGetFragmentsResult resultCallback)
    {
        if (_camera.AnalystControllerSource == null)
        {
            throw new NullReferenceException("Отсутствует архивный контроллер, невозможно получить фрагменты");
        }

        var cancellationTokenSource = new CancellationTokenSource();
        Action action = () =>
        {
            try
            {
                // Failures are logged and the fetch is retried with no delay until it succeeds or
                // the request is cancelled; success returns at once, so the empty-list callback
                // below runs only after cancellation.
                while (!cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        var arvhiveFragments = _camera.AnalystControllerSource.GetArchiveFragments(startTime, endTime);
                        resultCallback(startTime, endTime, arvhiveFragments);
                        return;
                    }
                    catch (Exception ex)
                    {
                        LogFacade.LogExceptionMessage(ex, "Ошибка при получении или обработке фрагментов");
                    }
                }
                resultCallback(startTime, endTime, new List<ArchiveFragment>(0));
            }
            catch (Exception ex)
            {
                LogFacade.LogExceptionMessage(ex, "Ошибка при обработке фрагментов");
            }
            finally
            {
                // Runs after success, cancellation or a throwing callback, so the list keeps only
                // requests still waiting or running.
                lock (_unprocessedGetterRequests)
                {
                    _unprocessedGetterRequests.Remove(cancellationTokenSource);
                }
            }
        };

        var isFirstRequest = false;
        lock (_unprocessedGetterRequests)
        {
            if (_fragmentsGetterTask == null)
            {
                _fragmentsGetterTask = new Task(action, TaskCreationOptions.LongRunning);
                _unprocessedGetterRequests.Add(cancellationTokenSource);
                _fragmentsGetterTask.Start();
                isFirstRequest = true;
            }
        }
        if (!isFirstRequest)
        {
            var cancelPreviousRequest = false;
            lock (_unprocessedGetterRequests)
            {
                // More than three pending requests cancels all of them; e.g. with four sources in
                // the list, a fifth call cancels those four, clears the list and keeps only
                // itself.
                if (_unprocessedGetterRequests.Count > 3)
                {
                    cancelPreviousRequest = true;
                    foreach (var request in _unprocessedGetterRequests)
                    {
                        request.Cancel();
                    }
                    _unprocessedGetterRequests.Clear();
                }
                _unprocessedGetterRequests.Add(cancellationTokenSource);
            }
            // Waits up to 15000 ms on the stored task, which is assigned only once, on the first
            // request.
            if (cancelPreviousRequest && !_fragmentsGetterTask.Wait(15000))
            {
                throw new TimeoutException("Не удалось дождаться завершения предыдущих задач на получение фрагментов");
            }
            // The continuation is registered with this request's token, so cancelling before it
            // starts keeps it from running and no callback is made; the check inside reports an
            // empty list when cancellation is seen as it begins.
            _fragmentsGetterTask.ContinueWith(x =>
            {
                if (cancellationTokenSource.IsCancellationRequested)
                {
                    resultCallback(startTime, endTime, new List<ArchiveFragment>(0));
                    return;
                }
                action();
            }, cancellationTokenSource.Token);
        }
        return cancellationTokenSource;
    }

    public void SetPlayParameters(DateTime startTime, DvrSearchMode dvrSearchMode, bool? forward, double speed)
    {
        _archiveSubStreamParameters = new ArchiveSubStreamParameters(startTime, dvrSearchMode, forward, speed);
    }

    public ArchiveSubStreamParameters GetPlayParameters()
    {
        // With nothing set yet, a fresh default built from the current UTC time is returned on
        // each call and is not stored.
        return _archiveSubStreamParameters ?? new ArchiveSubStreamParameters(DateTime.UtcNow);
    }
}
