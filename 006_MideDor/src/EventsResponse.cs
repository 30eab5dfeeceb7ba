/*
 * Result object of a log pull, holding the batch of events read in one request.
 */
using Newtonsoft.Json;

class EventsResponse
{
    private AccessUnitEvent[] _events;

    [JsonProperty("events")]
    public AccessUnitEvent[] Events { get { return _events; } set { _events = value; } }
}
