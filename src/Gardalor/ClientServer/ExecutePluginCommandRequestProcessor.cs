/*
 * Runs a serialized plugin command on a set of channels and collects one result per channel id.
 * ExecutePluginCommandRequestProcessor deserializes the command once in _Initialize.
 * ProcessAndGetResult then sends the command to each channel through the injected sender and
 * returns a dictionary keyed by channel id. PluginCommandRequestProcessor does the same through
 * channel analysers. It then serializes the dictionary itself and writes it to a TCP output
 * stream: first a wrapper that holds the block count, then length-prefixed blocks of at most 8
 * MiB. In both classes, a channel that throws gets a null entry and does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gardalor.Analysis;
using Gardalor.RealTimeFrameProviding;
using Gardalor.Util;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    internal class ExecutePluginCommandRequestProcessor : SingleObjectRequestProcessor<ExecutePluginCommandRequest, object>
    {
        private object _commandObject;
        private readonly IAnalystPluginCommandSender _analystPluginCommandSender;

        protected override bool IsBigResult => true;

        public ExecutePluginCommandRequestProcessor(IAnalystPluginCommandSender analystPluginCommandSender)
        {
            _analystPluginCommandSender = analystPluginCommandSender;
        }

        public override string ToString() => nameof(ExecutePluginCommandRequestProcessor);

        protected override void _Initialize(ExecutePluginCommandRequest request)
        {
            base._Initialize(request);

            var command = request.Command;

            // A deserialization failure is rethrown with the original exception as its inner
            // exception, so the request fails during initialization, before any channel is
            // contacted.
            try
            {
                using (var ms = new MemoryStream(command.ObjectBytes))
                    _commandObject = BinarySerializer.Deserialize5(ms);
            }
            catch (Exception ex)
            {
                throw new GardalorException("Не удалось десерелизовать объект плагинской команды", ex);
            }
        }

        protected override object ProcessAndGetResult(ExecutePluginCommandRequest request)
        {
            // Deserialization failures throw, so this only happens when the deserializer itself
            // returned null; the caller then gets null instead of a dictionary.
            if (_commandObject == null)
                return null;

            var command = request.Command;

            var results = new Dictionary<Guid, object>();
            var caughtExceptions = new List<Exception>();

            // Each channel is handled on its own, so the dictionary gets an entry for every
            // channel id even when some sends fail.
            foreach (var channelId in command.ChannelIds)
            {
                try
                {
                    var result = _analystPluginCommandSender.SendCommand(channelId, command.PluginId, _commandObject);
                    results.Add(channelId, result);
                }
                catch (Exception ex)
                {
                    // A failed channel is stored as null, so the caller cannot tell a failure from
                    // a genuine null result; the cause is only logged below.
                    results.Add(channelId, null);
                    caughtExceptions.Add(ex);
                }
            }

            // Failures are gathered and logged once, as a single AggregateException, after every
            // channel has been tried.
            if (caughtExceptions.Count > 0)
            {
                LoggerFactory.LogErrorWithMessage(
                    new AggregateException("Во время выполнения плагинских комманд были замечены неперехваченные исключения.",
                        caughtExceptions), "Errors while execute plugin commands.");
            }

            return results;
        }
    }

    [Obsolete("Оставлено для совместимости! Используй ExecutePluginCommandRequestProcessor. Ноябрь 2017.")]
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    internal class PluginCommandRequestProcessor : RequestProcessor<PluginCommandRequest>
    {
        private readonly PlatformServicesProvider _platformServicesProvider;
        private readonly IChannelAnalysers _channelAnalysersProvider;

        public PluginCommandRequestProcessor(PlatformServicesProvider platformServicesProvider,
            IChannelAnalysers channelAnalysersProvider)
        {
            _platformServicesProvider = platformServicesProvider;
            _channelAnalysersProvider = channelAnalysersProvider;
        }

        /// <summary>
        /// Builds one buffer with the encoded count followed by count bytes of outputBytes from
        /// offset, and writes it in a single call, so each block carries its own length prefix.
        /// </summary>
        private void WriteData(ChannelWriter windowedStreamWriter, byte[] outputBytes, int offset, int count)
        {
            var countBytes = AddressFormatter.GetBytes(count);
            var dataToSend = new byte[countBytes.Length + count];
            Buffer.BlockCopy(countBytes, 0, dataToSend, 0, countBytes.Length);
            Buffer.BlockCopy(outputBytes, offset, dataToSend, countBytes.Length, count);
            windowedStreamWriter.Write(dataToSend, 0, dataToSend.Length, false);
        }

        public override string ToString() => nameof(PluginCommandRequestProcessor);
        protected override void ProcessRequestInternal(PluginCommandRequest request)
        {
            var command = request.Command;

            object commandObject;
            try
            {
                // If deserialization fails, the error is logged and nothing is written to the
                // output stream.
                commandObject = BinarySerializer.Deserialize5(new MemoryStream(command.ObjectBytes));
            }
            catch (Exception ex)
            {
                LoggerFactory.LogErrorWithMessage(ex, "gjktu8rtyfsgsklty");
                return;
            }

            var results = new Dictionary<Guid, object>();

            foreach (var channelId in command.ChannelIds)
            {
                try
                {
                    // FindOrCreateAnalyser may return null; the ?. then makes the result null, and
                    // it is stored like any other result.
                    var result = _channelAnalysersProvider
                        .FindOrCreateAnalyser(channelId, true, false, false)?
                        .ProcessRequest(command.ClientId, command.PluginId, commandObject);
                    results.Add(channelId, result);
                }
                catch (Exception ex)
                {
                    results.Add(channelId, null);
                    LoggerFactory.LogErrorWithMessage(ex, "fuit78466e4treg");
                }
            }

            var outputBytes = results.TrySerialize();

            // 8 MiB is the largest payload block written to the stream.
            const int sizeLimit = 1024 * 1024 * 8;
            // The block count is a ceiling division. A 20 MiB payload gives (20971520 + 8388607) /
            // 8388608 = 3 blocks, and an empty payload gives 0.
            var largePayloadWrapper = new LargePayloadWrapper((outputBytes.Length + sizeLimit - 1) / sizeLimit);

            var wrapperBytes = largePayloadWrapper.TrySerialize();

            var outputStream =
                _platformServicesProvider.GetTcpServer().DataTransmit(OutputStream, 5, 0);

            // Disposing the stream happens only after the wrapper and all payload blocks have been
            // written.
            using (outputStream)
            {
                WriteData(outputStream, wrapperBytes, 0, wrapperBytes.Length);

                // Every block is 8 MiB except the last, which holds the remainder. For 20 MiB the
                // blocks are 8, 8 and 4 MiB, matching the count sent in the wrapper.
                for (var i = 0; i < outputBytes.Length; i += sizeLimit)
                {
                    WriteData(outputStream, outputBytes, i,
                        i + sizeLimit <= outputBytes.Length ? sizeLimit : outputBytes.Length - i);
                }
            }
        }
    }
}
