/*
 * Handles try-add-connection commands: it asks the registry to add the client connection, wraps
 * the boolean outcome in a response object, serializes that to JSON and then UTF-8 bytes, and
 * sends it back through the connection controller.
 */
using System;
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    /// <summary>
    /// The attribute ties this processor to the TryAddClientConnection command type.
    /// </summary>
    [CommandTypeAttribute(CommandType.TryAddClientConnection)]
    internal class TryAddClientConnectionCommandProcessor : BaseCommandProcessor<TryAddClientConnectionCommand>
    {
        private readonly IRemoteClientRegistry _multiServerClientConnectionsCounter;

        public TryAddClientConnectionCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory, IRemoteClientRegistry multiServerClientConnectionsCounter)
            : base(connectionController, commandResponseFactory)
        {
            _multiServerClientConnectionsCounter = multiServerClientConnectionsCounter;
        }

        protected override async Task ProcessCommandAsync(TryAddClientConnectionCommand command)
        {
            // The registry call is the only work done, and its result is the whole payload; its
            // arguments go user, client, server, the reverse of the command constructor's order.
            string responseString = JsonConvert.SerializeObject(new TryAddClientConnectionResponse(_multiServerClientConnectionsCounter.TryAddClientConnection(command.User, command.ClientId, command.ServerId)));
            var data = System.Text.Encoding.UTF8.GetBytes(responseString);
            // Echoing the request id and command type lets the sender match this result to its
            // request.
            var response = new CommandResponse(command.RequestId, command.CommandType, MessageCode.Result, data);
            await ConnectionController.SendResponseAsync(response);
        }
    }
}
