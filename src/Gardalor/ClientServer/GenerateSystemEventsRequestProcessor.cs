/*
 * Handles a request carrying core events by passing each one, in the order given, to
 * ServerContext.DistributeCoreEvent, and sends nothing back.
 */
using Gardalor.Archiving;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true)]
    class GenerateSystemEventsRequestProcessor : RequestProcessor<GenerateSystemEventsRequest>
    {
        public override string ToString()
        {
            return "GenerateSystemEventsRequestProcessor";
        }

        protected override void ProcessRequestInternal(GenerateSystemEventsRequest request)
        {
            foreach (var systemEvent in request.CoreEvents)
            {
                ServerContext.DistributeCoreEvent(systemEvent);
            }
        }
    }
}
