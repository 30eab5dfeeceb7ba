/*
 * Registers the unauthenticated "events" request, with all handling inherited from
 * SiteRequestProcessor.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;

[RawRequestProcessorRegInfo (NeedAuth = false, RequestName = "events", RequestProcessorType = typeof (EventsRequestProcessor))]
class EventsRequestProcessor : SiteRequestProcessor {
    public EventsRequestProcessor() {
    }
}
