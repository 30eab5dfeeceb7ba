/*
 * Handles the ForceAddClientConnections command. It records the sending server's id, replaces that
 * server's connections in the registry with the list from the command, and replies Success. When
 * the processor is released, it disconnects the last recorded server id.
 */
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using System;
using System.Threading.Tasks;

namespace Gardalor.Network.WebSockets
{
	[CommandTypeAttribute(CommandType.ForceAddClientConnections)]
	class ForceAddClientConnectionsCommandProcessor : BaseCommandProcessor<ForceAddClientConnectionsCommand>
	{
		private readonly IRemoteClientRegistry _multiServerClientConnectionsCounter;
		/// <summary>
		/// Stays Guid.Empty until a command arrives, so a release before any command passes
		/// Guid.Empty.
		/// </summary>
		private Guid _serverId = Guid.Empty;

		public ForceAddClientConnectionsCommandProcessor(ConnectionController connectionController, CommandResponseFactory commandResponseFactory, IRemoteClientRegistry multiServerClientConnectionsCounter) : base(connectionController, commandResponseFactory)
		{
			_multiServerClientConnectionsCounter = multiServerClientConnectionsCounter;
		}

		protected override async Task ProcessCommandAsync(ForceAddClientConnectionsCommand command)
		{
			// Only the latest command's server id is kept. After commands from servers A and then
			// B, release disconnects only B.
			_serverId = command.ServerId;
			_multiServerClientConnectionsCounter.ReplaceConnections(command.ServerId, command.CurrentClientConnections);

			// The reply is built only after ReplaceConnections returns, so a throw there sends no
			// Success.
			CommandResponse response = new CommandResponse(command.RequestId, command.CommandType, MessageCode.Success);

			await ConnectionController.SendResponseAsync(response);
		}

		public override async Task ReleaseAsync()
		{
			// The method contains no await, so the returned task is already complete when
			// DisconnectClient returns.
			_multiServerClientConnectionsCounter.DisconnectClient(_serverId);
		}
	}
}
