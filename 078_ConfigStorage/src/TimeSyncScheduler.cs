/*
 * Runs time synchronization with the storage in a background loop: one pass, then a twelve-hour
 * wait, or a five-minute wait after a failure. StartPeriodicSync cancels any earlier loop and
 * starts a new one with its own token, so earlier loops stop at their next cancellation check.
 */
using System;

public class TimeSyncScheduler
{
    private readonly TimeSynchronizer _timeSynchronizer;
    private int _galsaVelTimeSynchroPeriodMs = 43200000; //12 часов
    private int _galsaVelTimeSynchroRetryPeriodMs = 300000; //5 минут

    private System.Threading.CancellationTokenSource _cancelTokenSourceForInitializeConfigDataProviderObject;
    private readonly object _lockObject = new object();

    public TimeSyncScheduler(TimeSynchronizer timeSynchronizer)
    {
        _timeSynchronizer = timeSynchronizer;
    }

    public void StartPeriodicSync(IServerConfigClient configDataProvider)
    {
        if (configDataProvider == null)
        {
            throw new ArgumentNullException(nameof(configDataProvider));
        }
        lock (_lockObject)
        {
            // This is done under the lock, so of two concurrent starts the later one cancels the
            // earlier one's loop.
            _cancelTokenSourceForInitializeConfigDataProviderObject?.Cancel();

            _cancelTokenSourceForInitializeConfigDataProviderObject = new System.Threading.CancellationTokenSource();

            // The token is read before queuing, so a quick second start cannot hand this loop
            // the newer token.
            var token = _cancelTokenSourceForInitializeConfigDataProviderObject.Token;
            System.Threading.Tasks.Task.Run(() => StartGalsaVelTimeSynchroTask(configDataProvider, token));
        }
    }

    /// <summary>
    /// Cancellation ends the loop only between passes or during a wait, because the pass itself
    /// takes no token. OperationCanceledException is rethrown past the generic handler to the outer
    /// catch, which also catches it when the retry delay is cancelled.
    /// </summary>
    private async System.Threading.Tasks.Task StartGalsaVelTimeSynchroTask(IServerConfigClient configConnection, System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    await RunGalsaVelSynchroTimeInTask(configConnection).ConfigureAwait(false);
                    await System.Threading.Tasks.Task.Delay(_galsaVelTimeSynchroPeriodMs, cancellationToken).ConfigureAwait(false);
                }
                catch (System.OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    ConfigStorageLoggers.LogExceptionInfo(ex, "Не удалось синхронизировать время сервера с ЕХК.");
                    await System.Threading.Tasks.Task.Delay(_galsaVelTimeSynchroRetryPeriodMs, cancellationToken).ConfigureAwait(false);
                }
            }
        }
        catch (System.OperationCanceledException)
        {
            //сработал CancelationToken, прелываем процесс
        }
    }

    /// <summary>
    /// LongRunning asks the scheduler for a dedicated thread, since SynchronizeTime makes ten
    /// blocking storage calls.
    /// </summary>
    private System.Threading.Tasks.Task RunGalsaVelSynchroTimeInTask(IServerConfigClient configConnection)
    {
        var task = new System.Threading.Tasks.Task(
            () => _timeSynchronizer.SynchronizeTime(configConnection), 
            System.Threading.Tasks.TaskCreationOptions.LongRunning);
        task.Start();
        return task;
    }
}
