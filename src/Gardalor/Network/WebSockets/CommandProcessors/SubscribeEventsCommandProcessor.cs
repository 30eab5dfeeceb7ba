/*
 * Handles SubscribeEvents commands by forwarding each one to the event subscription service.
 * Initialize attaches the base class's connection controller to that service. ReleaseAsync
 * disposes the service, so this processor ends the service's lifetime.
 */
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

namespace Gardalor.Network.WebSockets.CommandProcessors
{
    [CommandTypeAttribute(CommandType.SubscribeEvents)]
    internal class SubscribeEventsCommandProcessor : BaseCommandProcessor<SubscribeEventsCommand>
    {
        private readonly IEventSubscriptionService _eventSenderCommandProcessorService;

        public SubscribeEventsCommandProcessor(ConnectionController connectionController,
            CommandResponseFactory commandResponseFactory,
            IEventSubscriptionService eventSenderCommandProcessorService) : base(connectionController,
            commandResponseFactory)
        {
            _eventSenderCommandProcessorService = eventSenderCommandProcessorService;
        }

        public override void Initialize()
        {
            // Binds the service to this processor's connection controller before any command is
            // processed through it.
            _eventSenderCommandProcessorService.AttachConnectionController(ConnectionController);
        }

        public override Task ReleaseAsync()
        {
            // Dispose is synchronous, so a completed task is returned. The service should not be
            // used by this processor afterwards.
            _eventSenderCommandProcessorService.Dispose();
            return Task.CompletedTask;
        }

        protected override async Task ProcessCommandAsync(SubscribeEventsCommand command)
        {
            // Awaiting here makes a subscription failure surface in the task returned to the base
            // class.
            await _eventSenderCommandProcessorService.SubscribeEventsAsync(command);
        }
    }
}
