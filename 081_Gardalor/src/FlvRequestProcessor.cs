/*
 * Registers the "flv" request, which requires authentication; all handling comes from
 * SiteRequestProcessor.
 */
using Gardalor.ClientServer;
using Gardalor.ClientServer.RawProcessors;

[RawRequestProcessorRegInfo (NeedAuth = true, RequestName = "flv", RequestProcessorType = typeof (FlvRequestProcessor))]
class FlvRequestProcessor : SiteRequestProcessor {
    public FlvRequestProcessor() {
    }
}
