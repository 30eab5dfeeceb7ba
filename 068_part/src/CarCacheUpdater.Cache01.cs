/*
 * Keeps an in-memory car cache in step with the data store. Start launches a background loop that
 * refreshes, then waits the interval, until Dispose cancels the shared token. Each refresh loads a
 * full snapshot and hands it to the cache store. The first successful refresh sets a manual-reset
 * event that WaitForStop lets callers block on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PlateRecognition.Common;

/// <summary>
///     Периодически обновляет кеш БД в памяти.
/// </summary>
class CarCacheUpdater
    : IDisposable
{
    private readonly ICarCacheStore _cacheStore;
    private readonly ICarDataStore _dataStore;
    private readonly CancellationTokenSource _cancellation;
    private readonly ManualResetEvent _loadedEvent;
    /// <summary>
    /// Guards the event so it is set only once.
    /// </summary>
    private bool _loaded;

    public CarCacheUpdater(ICarCacheStore cacheStore, ICarDataStore dataStore) {
        _cacheStore = cacheStore;
        _dataStore = dataStore;
        _cancellation = new CancellationTokenSource();
        _loadedEvent = new ManualResetEvent(false);
    }

    /// <summary>
    /// Returns true once the first snapshot has loaded, or false if timeoutMs passes first.
    /// </summary>
    public bool WaitForStop(int timeoutMs) {
        return _loadedEvent.WaitOne(timeoutMs);
    }

    public async Task RefreshAsync() {
        try {
            var snapshot = await _dataStore.LoadSnapshotAsync();
            // Замещаем весь кеш.
            _cacheStore.LoadSnapshot(snapshot);
            if (!_loaded) {
                _loaded = true;
                _loadedEvent.Set();
            }
        } catch (Exception ex) {
            PlateRecognitionCommon.Logger.LogInfoException(ex,
                "CarDatabaseServerCacheUpdater. Не смогли обновить кеш картотеки");
        }
    }

    public void Start(int intervalMs) {
        Task.Run(async () => await PollAsync(intervalMs), _cancellation.Token);
    }

    private async Task PollAsync(int intervalMs) {
        try {
            var token = _cancellation.Token;
            while (!token.IsCancellationRequested) {
                await RefreshAsync();
                // The wait starts only after the refresh finishes, so a slow load stretches the
                // period. Cancelling during the wait throws, which ends the loop.
                await Task.Delay(intervalMs, token);
            }
        } catch (OperationCanceledException) {
        }
    }

    public void Dispose() {
        _cancellation.Cancel();
        _cancellation.Dispose();
        _loadedEvent.Dispose();
    }
}
