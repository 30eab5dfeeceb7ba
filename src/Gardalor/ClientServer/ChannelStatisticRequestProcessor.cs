/*
 * Answers a streamed request for one real-time channel's stream statistics. Validation runs the
 * common archive-request checks first, then confirms the channel is configured and bound to this
 * server. Initialization fetches the statistics once and enqueues them into a queue that is handed
 * to the base as queueReader. If the fetch throws, the error is only logged, the queue stays empty
 * and _WorkDone reports the work as finished.
 */
using Gardalor.Config;
using Gardalor.RealTimeFrameProviding;
using Gardalor.RealTimeFrameProviding.Statistics;
using System;
using CommonTools.DataQueue;

namespace Gardalor.ClientServer
{
    [RequestProcessorRegInfo(NeedAuth = true, NeedConfig = true, NeedLicense = true, NeedSameVersion = false)]
    class ChannelStatisticRequestProcessor : StreamedRequestProcessor<ChannelStatisticsRequest, ChannelStatistics>
    {
        readonly RequestValidator _requestValidator;
        readonly IChannelsConfigReader _channelsConfigReader;
        readonly IRtChannelsProvider _rtChannelsProvider;
        readonly DataQueue<ChannelStatistics> _queue;

        public ChannelStatisticRequestProcessor(
            RequestValidator requestValidator,
            IChannelsConfigReader channelsConfigReader,
            IRtChannelsProvider rtChannelsProvider)
        {
            this._requestValidator = requestValidator;
            this._channelsConfigReader = channelsConfigReader;
            this._rtChannelsProvider = rtChannelsProvider;
            this._queue = new DataQueue<ChannelStatistics>(1, false, false);
            // Caps sending at one object, matching the single statistics snapshot enqueued per
            // request.
            this.MaxSentObjects = 1;
            this.queueReader = _queue;
        }

        public override string ToString() { return nameof(ChannelStatisticRequestProcessor); }

        protected override Exception _ValidateRequestSafe(ChannelStatisticsRequest request)
        {
            var commonError = _requestValidator.ValidateCommonArchiveRequest(request, ClientData);
            if (commonError != null)
                return commonError;
            // Binding is checked only after the common checks pass, so the first failure found is
            // the one returned.
            return ValidateChannelBindServer(request);
        }
        protected override void _Initialize(ChannelStatisticsRequest request)
        {
            try
            {
                // An unknown channel id or a failing statistics call lands in the catch below
                // instead of failing the request.
                var data = this._rtChannelsProvider.GetRealTimeCameraChannel(request.ChannelId).GetStreamsStatistics();
                this._queue.Enqueue(data);
            }
            catch (Exception e)
            {
                LoggerFactory.LogError(e, $"{ToString()}: Неудалось получить данные для отправки.");
            }
        }

        protected override void _PrepareDataForSending(ChannelStatisticsRequest request)
        { }
        
        protected override bool _WorkDone
        {
            // True once the single snapshot has been taken from the queue, or at once when nothing
            // was enqueued.
            get { return this._queue.Count <= 0; }
        }

        protected override void _Release()
        {

        }

        /// <summary>
        /// Returns null when valid, otherwise the first failed check: no configuration at all,
        /// channel absent from it, or channel bound to another server id.
        /// </summary>
        private Exception ValidateChannelBindServer(ServerRequest request)
        {
            var idCh = request.ChannelId;
            if (!_channelsConfigReader.ConfigExists)
            {
                return new GardalorException(global::Localization.Strings.Common.MsgNotConfigured);
            }


            var channelConfig = _channelsConfigReader.FindChannelConfig(idCh);

            if (channelConfig == null)
            {
                var txt = string.Format("Канал:{0} отсутствует в конфигурации", idCh);
                return new GardalorException(txt);
            }

            var srvId = channelConfig.Bindings.ServerId;

            var mySrvId = ServerContext.GetServerGuid();

            if (srvId != mySrvId)
            {
                var txt = string.Format("Канал: {0} не принадлежит серверу: {1}", idCh, mySrvId);

                return new GardalorException(txt);
            }

            return null;
        }
    }
}
