/*
 * Handles UnsubscribeEvents commands by forwarding each one to the event subscription service.
 * This class overrides neither Initialize nor ReleaseAsync, so it does not attach the connection
 * controller and does not dispose the service.
 */
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

namespace Gardalor.Network.WebSockets.CommandProcessors
{
    [CommandTypeAttribute(CommandType.UnsubscribeEvents)]
    internal class UnsubscribeEventsCommandProcessor : BaseCommandProcessor<UnsubscribeEventsCommand>
    {
        private readonly IEventSubscriptionService _eventSenderCommandProcessorService;

        public UnsubscribeEventsCommandProcessor(ConnectionController connectionController,
            CommandResponseFactory commandResponseFactory,
            IEventSubscriptionService eventSenderCommandProcessorService) : base(connectionController,
            commandResponseFactory)
        {
            _eventSenderCommandProcessorService = eventSenderCommandProcessorService;
        }

        protected override async Task ProcessCommandAsync(UnsubscribeEventsCommand command)
        {
            // Awaiting here makes an unsubscribe failure surface in the task returned to the base
            // class.
            await _eventSenderCommandProcessorService.UnsubscribeEventsAsync(command);
        }
    }
}
