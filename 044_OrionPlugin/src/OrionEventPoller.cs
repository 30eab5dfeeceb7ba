/*
 * Polls the client on a background thread every 500 ms for events in a sliding time window, and
 * raises EventReceived for each event not already in the previous non-empty batch. Each pass
 * counts the events from lastDate to now, fetches them in pages and filters out repeats. It then
 * resolves type and section names from the client's cached lists and moves the window start past
 * the newest delivered event. A PluginException is logged and polling continues; any other error
 * also reloads the client's general data. Dispose only clears the flag, so the thread exits after
 * its current pass and sleep.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

class OrionEventPoller : IDisposable
{
    const int PollIntervalMs = 500;
    readonly OrionClientWrapper _client;
    /// <summary>
    /// Marked volatile so that the poll thread sees the false written by Dispose from another
    /// thread.
    /// </summary>
    volatile bool _isRunning;

    /// <summary>
    /// Private, so instances come only from CreateAndStart, which always starts polling.
    /// </summary>
    OrionEventPoller(OrionClientWrapper client)
    {
        _client = client;
    }

    public event Action<AccessEventRecord> EventReceived;

    public static OrionEventPoller CreateAndStart(OrionClientWrapper client)
    {
        var poller = new OrionEventPoller(client);
        poller.Start();
        return poller;
    }

    public void Dispose()
    {
        _isRunning = false;
    }

    void Start()
    {
        _isRunning = true;

        var thread = new Thread(PollLoop)
        {
            IsBackground = true
        };
        thread.Start();
    }

    void PollLoop()
    {
        // The first window reaches five seconds back, so events from just before start are picked
        // up.
        var lastDate = DateTime.Now.AddSeconds(-5);
        var lastEvents = new List<OrionWsdlService.TEvent>();

        while (_isRunning)
        {
            var toDate = DateTime.Now;
            // If the clock is behind lastDate the window would be inverted, so it is widened to
            // one second past lastDate instead.
            if (toDate < lastDate)
                toDate = lastDate.AddSeconds(1);

            try
            {
                var eventCount = _client.GetEventsCount(lastDate, toDate);

                OrionIntegrationPlugin.Logger.LogDebug(string.Format("ReceiveEvents. Got {0} ", eventCount) + string.Format("from {0:O} to {1:O}", lastDate, toDate));

                var eventsCollection = new List<OrionWsdlService.TEvent>(eventCount);

                // Events are fetched page by page from the running offset until the counted total
                // is reached or the server returns an empty page.
                while (eventsCollection.Count < eventCount)
                {
                    var events = _client.GetEvents(lastDate, toDate, eventsCollection.Count, eventCount - eventsCollection.Count);
                    if (!events.Any())
                        break;
                    eventsCollection.AddRange(events);
                }

                var lastEventIds = lastEvents.Select(x => x.EventId).ToList();
                var receivedEvents = new List<OrionWsdlService.TEvent>();

                foreach (var receivedEvent in eventsCollection)
                {
                    // For example, if the previous batch held event 7 at 10:00:01 for item 3 and
                    // type 2, a new event with a different id but the same date, type and item is
                    // also skipped.
                    if (!lastEventIds.Contains(receivedEvent.EventId) && !lastEvents.Any(e => e.EventDate == receivedEvent.EventDate && e.EventTypeId == receivedEvent.EventTypeId && e.ItemId == receivedEvent.ItemId))
                        receivedEvents.Add(receivedEvent);
                }

                ProcessEvents(receivedEvents);

                // For example, if the newest delivered event is at 10:00:05.200, the next lastDate
                // is 10:00:05.201. With no new events, lastDate still gains 1 ms on each pass.
                lastDate = receivedEvents.OrderByDescending(x => x.EventDate).FirstOrDefault()?.EventDate ?? lastDate;
                lastDate = lastDate.AddMilliseconds(1);
                // Kept from the last pass with new events, so repeats still in the window are dropped.
                if (receivedEvents.Count > 0)
                    lastEvents = receivedEvents;
            }
            catch (PluginException ex)
            {
                OrionIntegrationPlugin.Logger.LogException(ex, "Orion error while getting events. Continue cycle");
            }
            catch (Exception ex)
            {
                OrionIntegrationPlugin.Logger.LogException(ex, "Exception while getting events. Reinitializing");
                try
                {
                    _client.LoadGeneralData();
                }
                catch (Exception reinitializeError)
                {
                    OrionIntegrationPlugin.Logger.LogException(reinitializeError, "Error while reinitializing");
                }
            }
            finally
            {
                // The sleep is in finally, so a failing pass also waits before the next attempt.
                Thread.Sleep(PollIntervalMs);
            }
        }
    }

    void ProcessEvents(List<OrionWsdlService.TEvent> receivedEvents)
    {
        foreach (var receivedEvent in receivedEvents)
        {
            // Unknown type or section ids give empty names and a non-alarm record rather than an
            // error.
            var type = _client.EventTypes.FirstOrDefault(x => x.Id == receivedEvent.EventTypeId);
            var typeName = type?.Description ?? string.Empty;
            var isAlarm = type?.IsAlarm ?? false;
            var sectionName = _client.Sections.FirstOrDefault(x => x.Id == receivedEvent.SectionId)?.Name ?? string.Empty;
            var itemId = receivedEvent.ItemId;

            var orionEvent = new AccessEventRecord(receivedEvent, typeName, isAlarm, sectionName, itemId);
            // A handler that throws is logged, and the rest of this batch is still delivered.
            try
            {
                EventReceived?.Invoke(orionEvent);
            }
            catch (Exception ex)
            {
                OrionIntegrationPlugin.Logger.LogException(ex, "Exception in event handler");
            }
        }
    }
}
