/*
 * Turns a view-info request into a SetViewInfoProcessor that carries the view info and the target
 * monitor id, and returns it to the RemoteClientCommandRequestProcessor base class.
 */
using System.Net.Http;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
    class SetViewInfoRequestProcessor : RemoteClientCommandRequestProcessor<SetViewInfoRemoteClientCommandRequest>
    {
        /// <summary>
        /// Forwards all three dependencies to the base class unchanged.
        /// </summary>
        public SetViewInfoRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext) : base(serverProvidingService, configStorageService, commandProcessorExecContext)
        {
        }

        protected override ClientSideProcessor GetClientCommandProcessor(SetViewInfoRemoteClientCommandRequest request)
        {
            // The view info goes in through the constructor, and the monitor id is set afterwards
            // from the request.
            var processor = new SetViewInfoProcessor(request.ViewInfo)
            {
                MonitorId = request.MonitorId
            };

            return processor;
        }
    }
}
