/*
 * Receives RusGuard log events on a dedicated background thread started by the constructor and
 * raises NewMessage for each one. The thread connects, retrying every two seconds, then reads the
 * newest event id as a starting point so older events are not replayed. After that it polls
 * roughly every 0.1 seconds for events after that id. Dispose clears _isRunning and disconnects;
 * _connectionLock orders this against the worker storing its connection id.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor;
using MiteNo;
using SyteLin.RusGuard.DAL.Entities.Entity;
using SyteLin.RusGuard.DAL.Entities.Entity.Log;

/// <summary>
/// RusGuard events receiver. Create an object and subscribe to NewMessage.
/// </summary>
internal class EventReceiver : IDisposable
{
    private readonly RusGuardClient _client;

    private readonly IMcLogger _logger;

    /// <summary>
    /// Volatile because the worker thread reads it while Dispose writes it from another thread.
    /// </summary>
    private volatile bool _isRunning = true;

    /// <summary>
    /// Guid.Empty until the worker connects, so Dispose disconnects only a connection that was
    /// actually recorded.
    /// </summary>
    private Guid _connectionId;

    private readonly object _connectionLock = new object();

    public event EventHandler<NewMessageEventArgs> NewMessage;

    public EventReceiver(RusGuardClient client, IMcLogger logger)
    {
        _client = client;
        _logger = logger;

        // A background thread does not keep the process alive; the GUID in the name tells threads
        // of different receivers apart.
        Thread thread = new Thread(ReceiveEvents){IsBackground = true, Name = "RusGuard Events Receive Work Thread " + Guid.NewGuid() };
        thread.Start();
    }

    private void ReceiveEvents(object state)
    {
        while(_isRunning)
        {
            try
            {
                var connectionId = _client.Connect();
                lock (_connectionLock)
                {
                    _connectionId = connectionId;
                    // If Dispose ran before this id was stored, it saw Guid.Empty and skipped
                    // disconnecting, so the worker disconnects here instead.
                    if (!_isRunning)
                    {
                        _client.Disconnect(connectionId);
                    }
                }
                break;
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, "Error connecting to RusGuard server");
                Thread.Sleep(2000);
            }
        }

        // Starting point for polling; with ids up to 150 already on the server, polling begins
        // from 150 and earlier events are not raised.
        long lastEventId = 0;
        bool counterReceived = false;
        while(!counterReceived && _isRunning)
        {
            try
            {
                lastEventId = GetCurrentEventId();
                counterReceived = true;
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, "Error in getting current event counter");
                Thread.Sleep(2000);
            }
        }

        while (_isRunning)
        {
            try
            {
                // A failed poll is logged and retried on the next pass with the same lastEventId.
                var logMessages = GetEventsFrom(lastEventId)?.Messages;
                if (logMessages != null && logMessages.Any())
                {
                    // For a batch with ids 101 to 150, the next poll starts from 150.
                    lastEventId = logMessages.Max(x => x.Id);

                    foreach (LogMessage logMessage in logMessages)
                    {
                        OnNewMessage(logMessage);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception, "Error in receiving RusGuard Events");
            }

            Thread.Sleep(TimeSpan.FromSeconds(0.1));
        }
    }

    private long GetCurrentEventId()
    {
        // Polls every two seconds until the server returns at least one event or Dispose clears
        // _isRunning, in which case -1 is returned.
        long id = -1;

        while (id == -1 && _isRunning)
        {
            var logMessages = GetLastEvent()?.Messages;
            if (logMessages != null && logMessages.Any())
            {
                id = logMessages.Max(x => x.Id);
            }
            else
            {
                Thread.Sleep(2000);
            }
        }

        return id;
    }

    private LogData GetLastEvent()
    {
        return _client.GetLastEvent(null, null, null, LogSubjectType.None);
    }

    private LogData GetEventsFrom(long fromId)
    {
        // Requests up to 1000 events in ascending date order, over the full date range and without
        // subject, authority or type filters.
        return _client.GetEvents(fromId: fromId, from: DateTime.MinValue, to: DateTime.MaxValue, subjectId: null,
            authority: null, activePersons: null, type: LogSubjectType.None, startRowIndex: 0, count: 1000, sortedColumn: LogMessageSortedColumn.DateTime, sortOrder: SortOrder.Ascending);
    }

    protected virtual void OnNewMessage(LogMessage message)
    {
        // Handlers run on the receiver's worker thread.
        EventHandler<NewMessageEventArgs> handler = NewMessage;
        if (handler == null) return;

        NewMessageEventArgs e = new NewMessageEventArgs(message);
        handler(this, e);
    }

    public void Dispose()
    {
        // The worker notices the cleared flag at its next loop check, so it may finish a pending
        // call or sleep after Dispose returns.
        lock (_connectionLock)
        {
            _isRunning = false;
            if (_connectionId != Guid.Empty)
            {
                _client.Disconnect(_connectionId);
            }
        }
    }
}
