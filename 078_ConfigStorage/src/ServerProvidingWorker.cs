/*
 * Keeps server time synchronized through TimeSynchronizer in a background loop. StartSync, under a
 * lock, cancels any previous loop's token and starts a new loop with a fresh token. StopSync
 * cancels the current one. Each pass runs a sync and then waits 12 hours; a failed pass is logged
 * and retried after 5 minutes, and cancellation during either wait ends the loop quietly.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ConfigProviding;
using ConfigStorage.StorageProviding;

public class ServerProvidingWorker
{
    private readonly TimeSynchronizer _timeSynchronizer;
    private CancellationTokenSource _cancellationProvidingTokenSource;
    private int _timeSyncIntervalMs = 12 * 60 * 60 * 1000; //Каждые 12 часов
    /// <summary>
    /// 5 * 60 * 1000 = 300000 ms, the wait after a failed sync before the next attempt.
    /// </summary>
    private int _syncRetryIntervalMs = 5 * 60 * 1000;
    private readonly object _sync = new object();
    
    public ServerProvidingWorker(TimeSynchronizer timeSynchronizer)
    {
        _timeSynchronizer = timeSynchronizer;
    }
    
    public void StartSync(IServerConfigClient configDataProvider)
    {
        if (configDataProvider == null)
        {
            throw new ArgumentNullException(nameof(configDataProvider));
        }

        lock (_sync)
        {
            _cancellationProvidingTokenSource?.Cancel();
            _cancellationProvidingTokenSource = new CancellationTokenSource();
            CancellationToken token = _cancellationProvidingTokenSource.Token;
            // The loop is not awaited; all of its exceptions are caught inside RunSyncLoopAsync.
            Task.Run(() => RunSyncLoopAsync(configDataProvider, token));
        }
    }

    /// <summary>Ends the running loop (the server's stop).</summary>
    public void StopSync()
    {
        lock (_sync)
            _cancellationProvidingTokenSource?.Cancel();
    }

    private async Task RunSyncLoopAsync(IServerConfigClient configDataProvider, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    await GetTimeSyncTask(configDataProvider).ConfigureAwait(false);
                    await Task.Delay(_timeSyncIntervalMs, ct).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so that cancellation leaves the loop through the outer catch
                    // instead of being logged as a failed sync.
                    throw;
                }
                catch (Exception exception)
                {
                    LoggerHub.LogExceptionWithMessage(exception, "Не удалось синхронизировать время сервера с ЕХК.");
                    // Cancellation during this retry wait throws outside the inner try, so it
                    // reaches the outer catch and ends the loop.
                    await Task.Delay(_syncRetryIntervalMs, ct).ConfigureAwait(false);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private Task GetTimeSyncTask(IServerConfigClient configDataProvider)
    {
        // LongRunning hints that the blocking sync should get its own thread rather than hold a
        // pool thread; the token is not passed, so a sync already running finishes before the loop
        // notices cancellation.
        Task result = new Task(() =>
        {
            _timeSynchronizer.SynchronizeTime(configDataProvider);
        }, TaskCreationOptions.LongRunning);
        
        result.Start();
        return result;
    }
}
