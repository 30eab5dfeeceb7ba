/*
 * Turns a grid-info request into a SetGridInfoProcessor that carries the grid info and the target
 * monitor id, and returns it to the RemoteClientCommandRequestProcessor base class.
 */
using System.Net.Http;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
    class SetGridInfoRequestProcessor : RemoteClientCommandRequestProcessor<SetGridInfoRemoteClientCommandRequest>
    {
        /// <summary>
        /// Forwards all three dependencies to the base class unchanged.
        /// </summary>
        public SetGridInfoRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext) : base(serverProvidingService, configStorageService, commandProcessorExecContext)
        {
        }

        protected override ClientSideProcessor GetClientCommandProcessor(SetGridInfoRemoteClientCommandRequest request)
        {
            // The monitor id is set after construction, while the grid info goes in through the
            // constructor.
            var processor = new SetGridInfoProcessor(request.GridInfo)
            {
                MonitorId = request.MonitorId
            };

            return processor;
        }
    }
}
