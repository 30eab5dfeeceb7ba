/*
 * Loads a face database from a session into a record store, and can keep reloading it in the
 * background at a fixed interval until disposed. The first successful load sets a manual-reset
 * event that WaitUntilLoaded waits on; later loads leave it set. The refresh loop and Dispose
 * share one cancellation source.
 */
using FaceRecognition;
using System;
using System.Threading;
using System.Threading.Tasks;
using FaceRecognition.Common;

internal class CacheUpdater : IDisposable
{
    public CacheUpdater(IFaceRecordStore store, IFaceDatabaseSession session)
    {
        _store = store;
        _session = session;
        _cancellation = new CancellationTokenSource();
        _loadedEvent = new ManualResetEvent(false);
    }
    /// <summary>
    /// Returns false if no load has succeeded within the timeout in milliseconds; once set, the
    /// event stays signalled, so later calls return true at once.
    /// </summary>
    public bool WaitUntilLoaded(int timeout)
    {
        return _loadedEvent.WaitOne(timeout);
    }
    public async Task LoadCacheAsync()
    {
        try
        {
            FaceDatabase database = await _session.OpenAsync();
            _store.SetDatabase(database);
            if (!_isLoaded)
            {
                _isLoaded = true;
                _loadedEvent.Set();
            }
        }
        catch (Exception e)
        {
            // Failures are only logged, so the refresh loop keeps running and waiters stay blocked
            // until a later load succeeds.
            LogManager.LogException(e, "CarDatabaseServerCacheUpdater. Не смогли обновить кеш картотеки");
        }
    }
    public void StartRefreshing(int interval)
    {
        Task.Run(async () =>
        {
            await RefreshLoopAsync(interval);
        }, _cancellation.Token);
    }
    private async Task RefreshLoopAsync(int interval)
    {
        try
        {
            while (!_cancellation.IsCancellationRequested)
            {
                await LoadCacheAsync();
                // When cancelled during the delay, this throws OperationCanceledException; the
                // catch below swallows it so the loop ends quietly.
                await Task.Delay(interval, _cancellation.Token);
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
    public void Dispose()
    {
        _cancellation.Cancel();
    }
    private readonly IFaceRecordStore _store;
    private readonly IFaceDatabaseSession _session;
    private readonly CancellationTokenSource _cancellation;
    private readonly ManualResetEvent _loadedEvent;
    private bool _isLoaded;
}
