/*
 * Polls a picture database every ten seconds and raises PlatesArrived with records not yet
 * delivered. The constructor connects and queries once, and each timer tick then either reconnects
 * or queries. Worker, the query's continuation, logs failures and drops empty or stale batches.
 * The rest are filtered against a time-and-id watermark guarded by _syncObject.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using GyrfalconPlugin;

class PlateEventPoller : IDisposable
{
    private const int requestIntervalInMilliseconds = 10000;
    private long _lastUid = 0;
    /// <summary>
    /// Watermark in Unix seconds, starting at creation time, so records older than the poller are
    /// never delivered.
    /// </summary>
    private int _dateSecond = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
    private readonly PictureDatabase _sqlExecutor;
    private readonly Timer _timer;
    public EventHandler<NewPlatesEventArgs> PlatesArrived;
    private readonly object _syncObject = new object();
    public PlateEventPoller(ConnectionSettings connectionSettings)
    {
        _sqlExecutor = new PictureDatabase(connectionSettings);
        // If the first connection fails, no query is made until a tick finds the connection open.
        if (_sqlExecutor.Connect() == ConnectionStatus.Success)
            RequestSqlData();
        _timer = new Timer(requestIntervalInMilliseconds);
        _timer.Elapsed += T_Elapsed;
        _timer.Start();

    }

    private void T_Elapsed(object sender, ElapsedEventArgs e)
    {
        // A tick that finds the connection closed waits two seconds and reconnects without
        // querying, so data arrives one tick later at the earliest.
        if (!_sqlExecutor.IsOpen)
        {
            System.Threading.Thread.Sleep(2000);
            _sqlExecutor.Connect();
        }
        else
            RequestSqlData();
    }

    private void RequestSqlData()
    {
        try
        {
            var task = _sqlExecutor.GetRecentPicturesAsync();
            // Worker runs after the query finishes; exceptions inside the task are logged there.
            task.ContinueWith(Worker);
        }
        catch (InvalidOperationException exception)
        {
            GyrfalconPluginDefinition.Logger.LogInfoException(exception, "Исключение при получении записей");
            if (!_sqlExecutor.IsOpen)
                _sqlExecutor.Connect();
        }
    }

    private void Worker(Task<List<PictureRecord>> task)
    {
        if (task.IsFaulted)
        {
            GyrfalconPluginDefinition.Logger.LogInfoException(task.Exception.GetBaseException(), "Исключение при получении записей");
            if (!_sqlExecutor.IsOpen)
                _sqlExecutor.Connect();
            return;
        }
        var models = task.Result;
        if (!models.Any())
            return;
        // Only the first record's time is checked here; if it is before the watermark, the whole
        // batch is dropped.
        var latestSeconds = models.First().Time;
        lock (_syncObject)
        {
            if (_dateSecond > latestSeconds)
                return;
        }
        CreateModelSetAndFireModelSetObtained(models);
    }

    private void CreateModelSetAndFireModelSetObtained(IEnumerable<PictureRecord> allModels)
    {
       
        lock (_syncObject)
        {
            // The first read starts in the constructor, before anyone can subscribe: its records wait for the next.
            if (PlatesArrived == null)
                return;
            // A record passes when its time is at or after the watermark and its id exceeds the
            // last id: with watermark 100 and last id 5, a record at time 100 with id 6 passes,
            // and one with id 5 does not.
            var resultList = allModels.Where(IsModelNotObtained).ToList();
            if (!resultList.Any())
                return;
            // The first passing record sets the new watermark. Subscribers run inside the lock, so
            // a slow one holds up other deliveries.
            _dateSecond = resultList.First().Time;
            _lastUid = resultList.First().Id;
            FireModelSetObtained(resultList);

        }
    }

    private void FireModelSetObtained(List<PictureRecord> plateModels)
    {
        var handler = PlatesArrived;
        if (handler == null)
            return;
        NewPlatesEventArgs args = new NewPlatesEventArgs(plateModels);
        handler.Invoke(this, args);

    }

    public void Dispose()
    {
        _timer.Stop();
        _timer.Elapsed -= T_Elapsed;
        _timer.Dispose();
        _sqlExecutor.Dispose();
    }

    private bool IsModelNotObtained(PictureRecord model)
        => model.Time >= _dateSecond && model.Id > _lastUid;
}
internal class NewPlatesEventArgs: EventArgs
{
    public NewPlatesEventArgs(List<PictureRecord> plateModels)
    {
        Plates = plateModels;
    }

    public List<PictureRecord> Plates { get; private set; }
}
