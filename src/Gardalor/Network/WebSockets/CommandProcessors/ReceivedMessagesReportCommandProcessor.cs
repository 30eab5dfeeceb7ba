/*
 * Handles a client's received-messages report. It passes the reported kilobyte count to the media
 * stream controller and reads the connection status. When the queue load factor exceeds 1, it
 * raises that status to critical. It then sends the status back as a UTF-8 JSON response tied to
 * the request id.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Gardalor.ClientServer.WebSockets;
using Gardalor.Network.WebSockets.Dto;

namespace Gardalor.Network.WebSockets.CommandProcessors {
    [CommandTypeAttribute(CommandType.ReceivedMessagesReport)]
    internal class ReceivedMessagesReportCommandProcessor : BaseCommandProcessor<ReceivedMessagesReportCommand> {
        private readonly IMediaStreamController _connectionOverloadingController;

        public ReceivedMessagesReportCommandProcessor(ConnectionController connectionController,
            CommandResponseFactory commandResponseFactory,
            IMediaStreamController connectionOverloadingController)
            : base(connectionController, commandResponseFactory) {
            _connectionOverloadingController = connectionOverloadingController;
        }

        protected override async Task ProcessCommandAsync(ReceivedMessagesReportCommand command) {
            // The kilobyte count is passed on unchanged, with no unit conversion here.
            int bytesReceived = command.ReceivedMessagesReportParams.KilobytesReceived;

            _connectionOverloadingController.StopStream(bytesReceived);
            var connectionStatus = _connectionOverloadingController.GetConnectionStatus();

            //если очереди переполнены - подстраховка от лавины, сервер отвечает, что состояние критическое
            if (_connectionOverloadingController.GetQueuesLoadFactor() > 1) {
                // A load factor above 1 overrides whatever status the controller returned; a load
                // factor of exactly 1 keeps it.
                connectionStatus = ConnectionOverloadStatus.Critical;
            }

            CommandResponse responseCommand = ConstructConnectionStatusResponse(command.RequestId, connectionStatus);

            await ConnectionController.SendResponseAsync(responseCommand);
        }

        /// <summary>
        /// Serializes the status payload to JSON and encodes it as UTF-8 bytes to form the response
        /// body.
        /// </summary>
        private static CommandResponse ConstructConnectionStatusResponse(Guid requestId, ConnectionOverloadStatus connectionStatus) {
            string jsonCommand = JsonHelper.Serialize(new ReceivedMessagesReportResponsePayload(connectionStatus));
            byte[] jsonBytes = Encoding.UTF8.GetBytes(jsonCommand);
            // The response reuses the incoming request id and the ReceivedMessagesReport command
            // type, and is marked as carrying data and an execution result.
            var responseCommand = new CommandResponse(requestId, CommandType.ReceivedMessagesReport, MessageCode.DataAndExecutionResult, jsonBytes);
            return responseCommand;
        }
    }
}
