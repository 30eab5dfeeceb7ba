/*
 * Watches a WebSocket connection for keep-alive commands and closes it when none arrives within
 * the timeout, which defaults to 60000 ms. A one-shot timer starts in Initialize. Each keep-alive
 * command restarts the timer, records the user name for the client id in the connected-clients
 * storage when the id is not empty, and sends an acknowledgement. If the timer fires first, an
 * error response is sent and the connection is closed with a protocol-error status. ReleaseAsync
 * stops and disposes the timer.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Gardalor.ClientServer.Owin.WebSockets.DTO;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Gardalor.Util.TaskUtility;

namespace Gardalor.Network.WebSockets.CommandProcessors {
	[CommandTypeAttribute(CommandType.KeepAlive)]
	internal class KeepAliveCommandProcessor : BaseCommandProcessor<KeepAliveCommand> {
		private readonly ConnectedClientsInfoStorage _singleServerConnectedClientsInfoStorage;
		private readonly System.Timers.Timer         _keepAliveTimer;

		public KeepAliveCommandProcessor(
			ConnectionController        connectionController,
			CommandResponseFactory      commandResponseFactory,
			ConnectedClientsInfoStorage singleServerConnectedClientsInfoStorage,
			int                         keepAliveTimeoutMs = 60000
		) : base(connectionController, commandResponseFactory) {
			_singleServerConnectedClientsInfoStorage = singleServerConnectedClientsInfoStorage;
			// AutoReset false makes the timer fire at most once per Start, so expiry needs a full
			// silent interval; Enabled false keeps it idle until Initialize is called.
			_keepAliveTimer                          = new System.Timers.Timer(keepAliveTimeoutMs) {
				Enabled   = false,
				AutoReset = false,
			};
			// Elapsed is raised on a thread-pool thread, so the async expiry handler is started
			// through TaskLauncher with an error message rather than awaited here.
			_keepAliveTimer.Elapsed += (sender, args) => TaskLauncher.LaunchTask(HandleKeepAliveExpiredAsync, "Exception during task execution");
		}

		protected override async Task ProcessCommandAsync(KeepAliveCommand keepAliveCommand) {
			// Stop followed by Start resets the countdown to the full interval; for example, a
			// keep-alive at 59 s gives the client another 60 s.
			_keepAliveTimer.Stop();
			_keepAliveTimer.Start();
			if (ConnectionController.GetClientId() != Guid.Empty)
				_singleServerConnectedClientsInfoStorage.RegisterClientUser(ConnectionController.GetClientId(),
					ConnectionController.GetAuthInfo().UserName);
			var response = CommandResponseFactory.CreateAckMessage(keepAliveCommand);
			await ConnectionController.SendResponseAsync(response);
		}

		public override void Initialize() {
			_keepAliveTimer.Start();
		}

		public override Task ReleaseAsync() {
			_keepAliveTimer.Stop();
			_keepAliveTimer.Dispose();
			return Task.CompletedTask;
		}

		private async Task HandleKeepAliveExpiredAsync() {
			_keepAliveTimer.Stop();
			// The error response goes out before the close so the client gets the reason while the
			// socket is still open.
			await SendKeepAliveExpiredResponseAsync();
			await ConnectionController.CloseConnectionAsync(WebSocketCloseStatus.ProtocolError, "keep-alive expired");
		}

		private async Task SendKeepAliveExpiredResponseAsync() {
			var errorResponse = CommandResponseFactory.CreateErrorMessage("keep-alive expired", CommandType.KeepAlive);
			await ConnectionController.SendResponseAsync(errorResponse);
		}
	}
}
