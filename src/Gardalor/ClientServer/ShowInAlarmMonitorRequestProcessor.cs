/*
 * Wraps the request's channel ID and message in a ShowInAlarmMonitorEvent and sends it out through
 * the server context as a system core event whose initiator is the server.
 */
using Gardalor;
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    public class ShowInAlarmMonitorRequestProcessor : RequestProcessor<ShowInAlarmMonitorRequest>
    {
        public override string ToString()
        {
            return "ShowInAlarmMonitorRequestProcessor";
        }

        protected override void ProcessRequestInternal(ShowInAlarmMonitorRequest request)
        {
            // No reply data is built; the event is only created here and distributed.
            var coreEvent = CoreEvent.CreateSystemEvent(new ShowInAlarmMonitorEvent(request.ChId, request.Msg), initiator: InitiatorProvider.GetInitiator(SystemInitiatorTypes.Server));
            ServerContext.DistributeCoreEvent(coreEvent);
        }
    }
}
