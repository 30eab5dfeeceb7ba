/*
 * Handles messenger-request WebSocket commands for one client connection: processing a command
 * enables channel delivery for that connection through the subscription service, and releasing the
 * handler disables it.
 */
using System;
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Gardalor.MessengerBotIntegration.DataTransferObject;
using Newtonsoft.Json;

[CommandType(CommandType.MessengerRequest)]
internal class WebSocketCommandHandler : CommandResult
{
	private readonly Guid connectionId;
	private readonly IChannelSubscriptionService channelSubscriptionService;

	public WebSocketCommandHandler(ConnectionController c, IChannelSubscriptionService subscriptionService)
	{
		// The client id is read once at construction, so the enable and disable calls always use
		// the same id.
		this.connectionId = c.GetClientId();
		this.channelSubscriptionService = subscriptionService;
	}

	public void Initialize()
	{
	}

	public async Task ProcessCommandAsync(string commandJsonStr)
	{
		await this.channelSubscriptionService.EnableChannelAsync(this.connectionId);
	}

	public async Task ReleaseAsync()
	{
		await this.channelSubscriptionService.DisableChannelAsync(this.connectionId);
	}
}
