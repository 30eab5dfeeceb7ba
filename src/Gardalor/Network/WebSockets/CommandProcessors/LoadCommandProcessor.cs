using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;

namespace Gardalor.Network.WebSockets.CommandProcessors {
    /// <summary>
    /// The session's load, which MainWebSocketConnection creates once a client is signed in: nothing in the source
    /// loads more for a session, so it starts with nothing to do and answers a "Load" command with an empty success.
    /// </summary>
    [CommandTypeAttribute(CommandType.Load)]
    internal class LoadCommandProcessor : BaseCommandProcessor<BaseClientCommand> {
        public LoadCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory)
            : base(connectionController, commandResponseFactory) {
        }

        protected override Task ProcessCommandAsync(BaseClientCommand command) {
            return ConnectionController.SendResponseAsync(CommandResponseFactory.CreateEmptySuccessMessage(command));
        }
    }
}
