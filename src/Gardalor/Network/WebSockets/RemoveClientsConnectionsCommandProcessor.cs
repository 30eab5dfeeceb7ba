/*
 * Handles the RemoveClientsConnections command. It passes the expired connections and the server
 * id to the registry's DisconnectClients and then replies Success. Unlike the force-add processor,
 * it keeps no server id and does no work on release.
 */
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using System.Threading.Tasks;

namespace Gardalor.Network.WebSockets
{
	[CommandTypeAttribute(CommandType.RemoveClientsConnections)]
	class RemoveClientsConnectionsCommandProcessor : BaseCommandProcessor<RemoveClientsConnectionsCommand>
	{
		private readonly IRemoteClientRegistry _multiServerClientConnectionsCounter;

		public RemoveClientsConnectionsCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory, IRemoteClientRegistry multiServerClientConnectionsCounter) : base(connectionController, commandResponseFactory)
		{
			_multiServerClientConnectionsCounter = multiServerClientConnectionsCounter;
		}

		protected override async Task ProcessCommandAsync(RemoveClientsConnectionsCommand command)
		{
			_multiServerClientConnectionsCounter.DisconnectClients(command.ExpiredClientConnections, command.ServerId);

			// The Success reply follows DisconnectClients, so if that call throws, no reply is
			// sent here.
			CommandResponse response = new CommandResponse(command.RequestId, command.CommandType, MessageCode.Success);

			await ConnectionController.SendResponseAsync(response);
		}
	}
}
