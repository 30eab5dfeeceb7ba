/*
 * Subscribes to the access unit's log over HTTP, pulls queued card and authentication events, and
 * writes one info log line per card event. Subscribe stores the subscription id that PullEvents
 * and Unsubscribe put into their request paths, so Subscribe or Resubscribe must succeed before a
 * pull sends anything. Every reply is unwrapped from the success and result envelope by
 * TryParseResult, and a failed reply leaves the stored id unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MideDor.DevCon._2N.Models.AccessUnit.IO;

class AccessUnitEventMonitor
{
    private readonly IMcLogger _logger;
    private readonly CgiWebClient _requestSender;
    private readonly Gardalor.RealTimeFrameProviding.ConnectionParameters _conParams;
    private readonly int _eventsRequestIntervalMs;
    private string _subscriptionId;

    public AccessUnitEventMonitor(ConnectionParameters conParams, CgiWebClient cgiCommandExecutor, int eventsRequestIntervalMs)
    {
        _conParams = conParams;
        _requestSender = cgiCommandExecutor;
        _eventsRequestIntervalMs = eventsRequestIntervalMs;
        _logger = LoggerFactory.GetLogger("2N_AccessUnit");
    }

    public void Subscribe()
    {
        // Integer division: an interval of 2500 ms gives 2, and anything under 1000 ms gives 0.
        var eventsDuration = _eventsRequestIntervalMs / 1000;
      
        // The include value is negated, so an eventsDuration of 5 sends include=-5; the filter
        // names the two AccessUnitEventType values by their ToString text.
        var subscribeCommand = string.Format("/api/log/subscribe?include=-{0}&", eventsDuration) +
                string.Format("filter={0},{1}", AccessUnitEventType.CardEntered, AccessUnitEventType.UserAuthenticated);

        var subscribeResponseJson = HttpRequestExecutor.ExecuteGetRequest(_requestSender,
            _conParams,
            subscribeCommand);

        Identified subscribeResponse;
        if (!this.TryParseResult<Identified>(subscribeResponseJson, out subscribeResponse))
        {
            return;
        }

        _subscriptionId = subscribeResponse.Id;
    }

    public void Unsubscribe()
    {
        HttpRequestExecutor.ExecuteGetRequest(_requestSender,
           _conParams,
           string.Format("/api/log/unsubscribe?id={0}", _subscriptionId));
    }

    public void Resubscribe()
    {
        // Only an existing subscription is cancelled before a new one is opened.
        if (!string.IsNullOrEmpty(_subscriptionId))
        {
            Unsubscribe();
        }

        Subscribe();
    }

    public void PullEvents()
    {
        if (string.IsNullOrEmpty(_subscriptionId))
        {
            return;
        }

        var command = string.Format("/api/log/pull?id={0}", _subscriptionId);
        var eventsJson = HttpRequestExecutor.ExecuteGetRequest(_requestSender,
            _conParams,
            command);

        EventsResponse events;
        if (!this.TryParseResult<EventsResponse>(eventsJson, out events))
        {
            return;
        }

        foreach (var eventData in events.Events)
        {
            var eventTime = UnixTimeConverter.FromUnixSeconds(eventData.UtcTime, DateTimeKind.Utc);
            // The whole batch is passed so a card event can find an authentication event from the
            // same pull.
            var cardValidState = GetCardDescription(eventData, events.Events);

            // Authentication events serve only as matches for card events and get no log line of
            // their own.
            if (eventData.EventType == AccessUnitEventType.UserAuthenticated.ToString())
            {
                continue;
            }

            _logger.LogInfo(
                string.Format("Date={0}, ", eventTime.ToString("yyyy-MM-dd HH:mm:ss")) +
                string.Format("CardId={0}, ", eventData.Params.UserId) +
                string.Format("Description={0}", cardValidState));
        }
    }

    /// <summary>
    /// Returns "Invalid" unless the event is a card entry marked valid and an authentication event
    /// in the batch has exactly the same UtcTime. The first such match in array order wins, so a
    /// name Guest gives "Guest, Valid".
    /// </summary>
    private static string GetCardDescription(AccessUnitEvent eventData, IEnumerable<AccessUnitEvent> events)
    {
        var isCardEntred = eventData.EventType == AccessUnitEventType.CardEntered.ToString()
            && eventData.Params.IsValid;
        if (!isCardEntred)
        {
            return "Invalid";
        }

        var authenticatedEvent = events.FirstOrDefault(e =>
                e.UtcTime == eventData.UtcTime
                && e.EventType == AccessUnitEventType.UserAuthenticated.ToString());

        return authenticatedEvent == null 
            ? "Invalid"
            : string.Format("{0}, Valid", authenticatedEvent.Params.Name);
    }

    /// <summary>
    /// Casts result to JObject, so it must be a JSON object before it is converted to T0; on
    /// failure the raw reply is logged and response stays at its default.
    /// </summary>
    private bool TryParseResult<T0>(string responseJson, out T0 response)
    {
        response = default(T0);

        var responseJObject = JsonConvert.DeserializeObject<ApiResponse>(responseJson);
        if (!responseJObject.Success)
        {
            _logger.LogError(
                string.Format("Device error occurs during request processing: {0}", responseJson));
            return false;
        }

        var jsonObject = (JObject)responseJObject.Result;
        response = jsonObject.ToObject<T0>();
        return true;
    }
}
