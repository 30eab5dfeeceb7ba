/*
 * Polls the database every 10 seconds for the latest plate records and raises PlatesProcessed with
 * only those whose id exceeds the last id already sent. The timer callback reconnects when the
 * connection is closed. Otherwise it starts an asynchronous read whose continuation filters the
 * rows. _counter is shared between continuations and guarded by _syncObj.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using RayPlugin;
namespace RayPlugin {

class Connection : IRayEventSource
{
    #region Fields

    private const int BdRequestIntervalMilliseconds = 10000;

    private long _counter; // номер считанного последнего события
    private readonly DatabaseClient _newClient;
    private readonly Timer _bdRequestTimer;

    private readonly object _syncObj = new object();

    public event EventHandler<NewRecordsEventArgs> PlatesProcessed;

    #endregion

    #region Constructor/destructor

    public Connection(ConnectionSettings settings)
    {
        _newClient = new DatabaseClient(settings);
        // On a failed first connect, ConnectDb's read throws InvalidOperationException, which it
        // catches, logs and answers with another connect attempt.
        if (_newClient.Connect() != ConnectionStatus.Success)
        {
            ConnectDb();
        }

        _bdRequestTimer = new Timer(BdRequestIntervalMilliseconds);
        _bdRequestTimer.Elapsed += _bdRequestTimer_Elapsed;
        _bdRequestTimer.Start();
    }

    /// <summary>
    /// Runs on a thread-pool thread each tick. A closed connection waits 1 s, tries to reconnect,
    /// and skips this tick's read.
    /// </summary>
    private void _bdRequestTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        if (!_newClient.IsOpen)
        {
            System.Threading.Thread.Sleep(1000);
            _newClient.Connect();
            return;
        }
        ConnectDb();
    }

    private void ConnectDb()
    {
        try
        {
            _newClient.ReadLatestAsync()
                .ContinueWith(OnReadResult);
        }
        catch (InvalidOperationException ex)
        {
            RayPluginDefinition.Logger.LogInfoException(ex, "Исключение при получении записей");
            if (!_newClient.IsOpen)
            {
                _newClient.Connect();
            }
        }
    }

    private void OnReadResult(System.Threading.Tasks.Task<List<PlateRecord>> result)
    {
        // Rows arrive ordered by id descending, so First() holds the highest id.
        var items = result.Result;

        if (!items.Any()) return;

        var lastId = items.First().Id;

        lock (_syncObj)
        {
            // Drops a batch whose newest id is below the last sent id, e.g. _counter 500 and
            // newest 480.
            if (_counter > lastId && _counter != 0)
                return;
        }

        SendViaEvent(items);
    }

    private void SendViaEvent(IEnumerable<PlateRecord> rows)
    {
        lock (_syncObj)
        {
            // With _counter 500 and ids 503, 502, 501, 500, three records are sent and _counter
            // becomes 503. Handlers run while the lock is held.
            var itemsToSend = new List<PlateRecord>(rows.Where(IsNew));

            if (!itemsToSend.Any()) return;

            _counter = itemsToSend.First().Id;

            OnNewPlateEvent(itemsToSend);
        }
    }

    private void OnNewPlateEvent(List<PlateRecord> plates)
    {
        var evt = PlatesProcessed;

        if (evt == null)
            return;

        var args = new NewRecordsEventArgs(plates);

        evt(this, args);
    }

    public void Dispose()
    {
        _bdRequestTimer.Stop();
        _newClient.Dispose();
    }

    #endregion

    #region Private methods

    private bool IsNew(PlateRecord item)
    {
        return item.Id > _counter;
    }

    #endregion
}
}
