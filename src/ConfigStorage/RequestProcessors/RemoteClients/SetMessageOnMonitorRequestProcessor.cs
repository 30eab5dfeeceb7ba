/*
 * Turns a monitor-message request into a SetMessageOnMonitorProcessor that carries the target
 * monitor id and the message text, and returns it to the RemoteClientCommandRequestProcessor base
 * class.
 */
using System.Net.Http;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.RemoteClientControl.Processors;

namespace ConfigStorage.RequestProcessors.RemoteClients
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = true)]
    class SetMessageOnMonitorRequestProcessor : RemoteClientCommandRequestProcessor<SetMessageOnMonitorRequest>
    {
        /// <summary>
        /// Forwards all three dependencies to the base class unchanged.
        /// </summary>
        public SetMessageOnMonitorRequestProcessor(IConfigServiceHost serverProvidingService, IServiceInitializer configStorageService, Gardalor.CommandContext commandProcessorExecContext) : base(serverProvidingService, configStorageService, commandProcessorExecContext)
        {
        }

        protected override ClientSideProcessor GetClientCommandProcessor(SetMessageOnMonitorRequest request)
        {
            // Both values are copied from the request as they are, with no checks on the monitor
            // id or the message.
            var processor = new SetMessageOnMonitorProcessor()
            {
                MonitorId = request.MonitorId,
                Message = request.Message
            };

            return processor;
        }
    }
}
