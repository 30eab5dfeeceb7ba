/*
 * Answers a request for a channel's output sound codec by finding the channel's device config and
 * handing exactly one codec to the streamed base class through a single-slot queue. The codec
 * comes from a static cache keyed by the device IP, or else from the device type's codec getter.
 * Cache reads and writes lock the dictionary. The getter call also holds a lock on the getter
 * delegate object, so callers that obtain the same delegate compute the codec once and then reuse
 * the cached result.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using Gardalor.Config;
using Gardalor.IpDevices.OutputSoundCodecs;
using Gardalor.IpDevices.Registration;
using Gardalor.IpDevices.Connection;
using Gardalor.DataTransferRecorder;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    internal class GetOutputSoundCodecRequestProcessor : StreamedRequestProcessor<GetOutputSoundCodecRequest, OutputSoundCodec>
    {
        public override string ToString()
        {
            return "GetOutputSoundCodecRequestProcessor";
        }

        public GetOutputSoundCodecRequestProcessor(IChannelsConfigReader channelsConfigReader)
        {
            // Capacity 1 matches MaxSentObjects = 1: each request yields a single codec.
            _queue = new DataQueue<OutputSoundCodec>(1, false, false);
            _channelsConfigReader = channelsConfigReader;
            base.queueReader = _queue;
            base.MaxSentObjects = 1;
        }

        protected override void _Initialize(GetOutputSoundCodecRequest request)
        {
        }

        protected override void _PrepareDataForSending(GetOutputSoundCodecRequest request)
        {
            var chDef = _channelsConfigReader.FindChannelConfig(request.ChannelId).ChDef;
            string key = chDef.Ip;

            OutputSoundCodec codec;
            // Fast path: a cached codec is sent without calling the device getter.
            lock (DynamicOutputCodecsMapCache)
            {
                if (DynamicOutputCodecsMapCache.TryGetValue(key, out codec))
                {
                    _queue.Enqueue(codec);
                    return;
                }
            }

            var getSoundCodec = PluginFactory.GetDeviceRegistry().DevTypes[chDef.DevTypeId].GetOutputSoundCodec;
            // The cache is checked again inside the getter lock, so a codec stored by another
            // request while this one waited is reused rather than computed again.
            lock (getSoundCodec)
            {
                bool calculate;
                lock (DynamicOutputCodecsMapCache)
                {
                    calculate = !DynamicOutputCodecsMapCache.TryGetValue(key, out codec);
                }

                if (calculate)
                {
                    try
                    {
                        // Failures other than OutOfMemoryException are logged and leave codec
                        // null, and that null is still enqueued below.
                        codec = getSoundCodec(chDef.ExtractConnectionParameters());
                    }
                    catch (OutOfMemoryException) { throw; }
                    catch (Exception ex)
                    {
                        LoggerFactory.LogErrorWithMessage(ex, $"Не удалось получить звуковой кодек для передачи звука");
                    }

                    // Only fixed codecs are cached, so null and DynamicOutputSoundCodec results
                    // are fetched again on every request.
                    if (codec != null //важная проверка, что полученный кодек не динамический
                        && !(codec is DynamicOutputSoundCodec))
                    {
                        lock (DynamicOutputCodecsMapCache)
                        {
                            DynamicOutputCodecsMapCache.Add(chDef.Ip, codec);
                        }
                    }
                }
            }
            _queue.Enqueue(codec);
            _workDone = true;
        }

        /// <summary>
        /// Static, so it is shared by all processor instances. Because it is keyed by device IP,
        /// channels on the same IP get the same cached codec.
        /// </summary>
        private static readonly Dictionary<string, OutputSoundCodec> DynamicOutputCodecsMapCache =
            new Dictionary<string, OutputSoundCodec>();

        protected override bool _WorkDone
        {
            get
            {
                return _workDone;
            }
        }

        protected override Exception _ValidateRequestSafe(GetOutputSoundCodecRequest request)
        {
            // Channel ids unknown to this server are rejected before the base validation runs.
            if (!ServerContext.HasServerChannel(request.ChannelId))
            {
                return new GardalorException("Указанный в запросе канал отсуствует на сервере");
            }
            return base._ValidateRequestSafe(request);
        }

        protected override void _Release()
        {
        }

        bool _workDone;
        private readonly IChannelsConfigReader _channelsConfigReader;

        private readonly DataQueue<OutputSoundCodec> _queue;
    }
}
