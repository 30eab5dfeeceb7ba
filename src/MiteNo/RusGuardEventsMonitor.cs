/*
 * Polls the RusGuard event log on a background thread and raises NewMessage for each new entry.
 * The thread connects with retries, takes the newest event ID as its starting point so older
 * entries are not replayed, then asks for events from that ID every 100 ms. Dispose stops all
 * three loops through _isAlive and ends the server session; the client itself stays open for its
 * owner to dispose.
 */
using System;
using System.Linq;
using System.Threading;
using Gardalor;
using CalraTec;

namespace MiteNo
{
    class RusGuardEventsMonitor : IDisposable
    {
        public event EventHandler<RusGuardLogMessageArg> NewMessage;

        /// <summary>
        /// Volatile so the poll thread sees the write from Dispose without locking.
        /// </summary>
        private volatile bool _isAlive = true;

        private readonly RusGuardClient _client;
        private readonly IMcLogger _logger;
        private string _sessionId;
        /// <summary>
        /// Guards _sessionId so Dispose and the connect step agree on whether a session must be
        /// disconnected.
        /// </summary>
        private readonly object _sessionLock = new object();

        public RusGuardEventsMonitor(RusGuardClient client, IMcLogger logger)
        {
            _client = client;
            _logger = logger;
            // The thread starts in the constructor, and as a background thread it does not keep
            // the process alive.
            var thread = new Thread(EventsPollThreadWorkFunc)
            {
                IsBackground = true,
                Name = "RusGuard Events Receive Work Thread " + Guid.NewGuid()
            };
            thread.Start();
        }

        private void EventsPollThreadWorkFunc(object obj)
        {
            long lastId = 0;


            while (_isAlive)
            {
                try
                {
                    var sessionId = _client.Connect();
                    lock (_sessionLock)
                    {
                        _sessionId = sessionId;
                        // If Dispose ran before the session ID was stored, it found no session, so
                        // the thread disconnects it here.
                        if (!_isAlive)
                        {
                            _client.Disconnect(sessionId);
                        }
                    }
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Error connecting to RusGuard server");
                    Thread.Sleep(2000);
                }
            }

            bool lastIdReceived = false;
            while (!lastIdReceived && _isAlive)
            {
                try
                {
                    // Exceptions are retried after 2 s; when -1 comes back because of Dispose,
                    // _isAlive is false and the poll loop below never starts.
                    lastId = GetLastEventId();
                    lastIdReceived = true;
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Error in getting current event counter");
                    Thread.Sleep(2000);
                }
            }


            while (_isAlive)
            {
                try
                {
                    var messages = GetEventsFrom(lastId)?.Messages;
                    if (messages != null && messages.Any())
                    {
                        // lastId moves to the batch's highest ID before dispatch; handlers run on
                        // this thread, and one that throws ends the batch, with the error logged
                        // below.
                        lastId = messages.Max(x => x.Id);
                        foreach (var message in messages)
                        {
                            OnNewMessage(message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex, "Error in receiving RusGuard Events");
                }
                // The 100 ms pause follows both successful and failed polls.
                Thread.Sleep(TimeSpan.FromSeconds(0.1));
            }
        }

        /// <summary>
        /// Polls every two seconds until the log returns at least one event or the monitor is
        /// disposed, in which case -1 is returned.
        /// </summary>
        private long GetLastEventId()
        {
            long result = -1;
            while (result == -1 && _isAlive)
            {
                var messages = GetLastEvent()?.Messages;
                if (messages != null && messages.Any())
                {
                    result = messages.Max(x => x.Id);
                }
                else
                {
                    Thread.Sleep(2000);
                }
            }

            return result;
        }

        private LogData GetLastEvent()
        {
            return _client.GetLastEvent(null, null, null, LogSubjectType.None);
        }
        private LogData GetEventsFrom(long fromId)
        {
            return _client.GetEvents(
                fromId,
                DateTime.MinValue,
                DateTime.MaxValue,
                null,
                null,
                null,
                LogSubjectType.None,
                0,
                1000,
                LogMessageSortedColumn.DateTime,
                SortOrder.Ascending);
        }

        protected virtual void OnNewMessage(LogMessage message)
        {
            // Copied to a local so an unsubscribe between the null check and the call cannot null
            // the delegate.
            var handler = NewMessage;
            if (handler != null)
            {
                var arg = new RusGuardLogMessageArg(message);
                handler(this, arg);
            }
        }

        #region IDisposable implementation

        public void Dispose() {
            // Shares the lock with the connect step, so the session is disconnected whether
            // Dispose runs before or after its ID is stored.
            lock (_sessionLock)
            {
                _isAlive = false;
                if (_sessionId != null)
                {
                    _client.Disconnect(_sessionId);
                }
            }
        }

        #endregion
    }
}
