/*
 * Handles ExecutePluginCommand requests. The PluginCommand's ObjectBytes are binary-deserialized
 * and handed to the channel analyser for its first channel id. The analyser's result is
 * binary-serialized into a Success response with the same request id. Any exception on that path,
 * including a failed deserialization, becomes an error response with the exception message. In
 * service mode an existing analyser is only looked up; otherwise one is found or created.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Gardalor.Analysis;
using Gardalor.ClientServer.WebSockets;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json;

namespace Gardalor.Network.WebSockets.Dto
{
    [CommandTypeAttribute(CommandType.ExecutePluginCommand)]
    internal class ExecutePluginCommandCommandProcessor : BaseCommandProcessor<ExecutePluginCommandCommand>
    {
        private readonly IChannelAnalysers _channelAnalysersProvider;

        public ExecutePluginCommandCommandProcessor(
            ConnectionController connectionController,
            CommandResponseFactory commandResponseFactory,
            IChannelAnalysers channelAnalysersProvider)
            : base(connectionController, commandResponseFactory)
        {
            _channelAnalysersProvider = channelAnalysersProvider;
        }

        protected override async Task ProcessCommandAsync(ExecutePluginCommandCommand commandCommand)
        {
            try
            {
                var result = GetResultOrDefault(commandCommand);
                // A null result is sent as a Success response with a null payload. This includes
                // the case where the command data deserialized to null and the analyser was never
                // called.
                var responseBytes = result == null ? null : BinarySerializer.Serialize(result);
                var resultCommandResponse = new CommandResponse(
                    commandCommand.RequestId,
                    CommandType.ExecutePluginCommand,
                    MessageCode.Success,
                    responseBytes);
                await ConnectionController.SendResponseAsync(resultCommandResponse);
            }
            catch (Exception e)
            {
                var errorResponse = CommandResponseFactory.CreateErrorMessage(e.Message, commandCommand);
                await ConnectionController.SendResponseAsync(errorResponse);
            }
        }

        private object GetResultOrDefault(ExecutePluginCommandCommand commandCommand)
        {
            var pluginCommand = commandCommand.PluginCommand;

            object deserializedCommandData;
            try
            {
                using (var objectStream = new MemoryStream(pluginCommand.ObjectBytes))
                {
                    deserializedCommandData = BinarySerializer.Deserialize<object>(objectStream);
                }
            }
            catch (Exception e)
            {
                // The original exception stays attached as the inner exception. The catch in
                // ProcessCommandAsync then sends only this wrapper's message to the client.
                throw new GardalorException(
                    "Не удалось десерелизовать объект плагинской команды",
                    e);
            }

            if (deserializedCommandData == null)
                return null;

            var analyser = GetChannelAnalyser(pluginCommand);
            return analyser.ProcessRequest(
                pluginCommand.ClientId,
                pluginCommand.PluginId,
                deserializedCommandData);
        }

        private ChannelAnalyser GetChannelAnalyser(PluginCommand pluginCommand)
        {
            // First() throws an InvalidOperationException when ChannelIds is empty. When several
            // ids are given, only the first one picks the analyser.
            var channelId = pluginCommand.ChannelIds.First();
            ChannelAnalyser channelAnalyser;
            if (ArchiveFlags.IsServiceMode())
            {
                channelAnalyser = _channelAnalysersProvider.FindChannelAnalyser(channelId);
            }
            else
            {
                channelAnalyser = _channelAnalysersProvider.FindOrCreateAnalyser(channelId);
            }

            return channelAnalyser;
        }
    }
}
