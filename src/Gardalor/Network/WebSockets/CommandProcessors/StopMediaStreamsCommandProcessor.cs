/*
 * Answers a stop-media-streams command by passing the requested ids to the archive query service's
 * FilterCameraIds and wrapping the result in a StopMediaStreamsResponse. That response is
 * serialized to JSON, encoded as UTF-8 bytes and sent back as a CommandResponse that carries the
 * command's request id and command type.
 */
using System.Text;
using System.Threading.Tasks;
using Gardalor.ClientServer.Owin.WebSockets.DTO;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.CommandProcessors {
	[CommandTypeAttribute(CommandType.StopMediaStreams)]
	internal class StopMediaStreamsCommandProcessor : BaseCommandProcessor<StopMediaStreamsCommand> {
		private readonly IArchiveQueryService _mediaStreamProvider;

		public StopMediaStreamsCommandProcessor(
			ConnectionController    connectionController,
			CommandResponseFactory  commandResponseFactory,
			IArchiveQueryService    mediaStreamProvider
		) : base(connectionController, commandResponseFactory) {
			_mediaStreamProvider = mediaStreamProvider;
		}

		protected override async Task ProcessCommandAsync(StopMediaStreamsCommand stopCommand) {
			var requestIdsToStop = stopCommand.StopMediaStreamParams.RequestIdsToStop;

			var responseJson   = JsonConvert.SerializeObject(new StopMediaStreamsResponse(_mediaStreamProvider.FilterCameraIds(requestIdsToStop)));
			var responseBinary = Encoding.UTF8.GetBytes(responseJson);

			// This response is built directly with MessageCode.Response rather than through
			// CommandResponseFactory, so the payload bytes come from this processor.
			var response = new CommandResponse(stopCommand.RequestId, stopCommand.CommandType, MessageCode.Response, responseBinary);

			await ConnectionController.SendResponseAsync(response);
		}
	}
}
