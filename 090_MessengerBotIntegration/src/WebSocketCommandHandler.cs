using System;
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Gardalor.ClientServer.WebSockets.Handler;
using Gardalor.ClientServer.WebSockets.Handler.ClientToServer.CommandPayload;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Newtonsoft.Json;

/// <summary>
/// Turns a connection's channel subscription on and off; any command received enables it, and
/// release disables it.
/// </summary>
[ClientToServerCommand(CommandType.MessengerRequest)]
internal class WebSocketCommandHandler : ClientToServerCommandProcessorBase
{
	private readonly Guid connectionId;
	private readonly IChannelSubscriptionService channelSubscriptionService;

	public WebSocketCommandHandler(ClientConnection c, IChannelSubscriptionService subscriptionService)
	{
		this.connectionId = c.GetConnectionId();
		this.channelSubscriptionService = subscriptionService;
	}

	public void Initialize()
	{
	}

	/// <summary>
	/// The command text is not read; every command enables the channel for this connection.
	/// </summary>
	public async Task ProcessCommandAsync(string commandJsonStr)
	{
		await this.channelSubscriptionService.EnableChannelAsync(this.connectionId);
	}

	public async Task ReleaseAsync()
	{
		await this.channelSubscriptionService.DisableChannelAsync(this.connectionId);
	}
}
