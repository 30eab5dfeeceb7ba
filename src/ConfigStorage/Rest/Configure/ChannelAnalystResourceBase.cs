/*
 * Serves one channel's settings for a single analyst module over REST. The constructor stores the
 * channel id and builds a settings manager for the module id passed in by derived classes. Get and
 * Put both resolve the channel from the given CommonConfig through GetChannel, and Put then passes
 * the raw request body to that manager.
 */
using System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

namespace ConfigStorage.Rest.Configure
{
    internal abstract class ChannelAnalystResourceBase : RestResourceBase
    {
        private readonly Guid _channelId;
        private readonly AnalystSettingsManager _analystParamsService;

        protected ChannelAnalystResourceBase(Guid channelId, Guid moduleId)
        {
            _channelId = channelId;
            _analystParamsService = new AnalystSettingsManager(moduleId);
        }
        protected AnalystSettingsManager AnalystService => _analystParamsService;

        public override object Get(CommonConfig commonConfig)
        {
            var channel = GetChannel(commonConfig);
            return AnalystService.GetAnalystSettings(commonConfig, channel);
        }

        public override object Put(CommonConfig commonConfig, string requestBody)
        {
            if (string.IsNullOrEmpty(requestBody))
                throw new RestParsingException("Body is empty");

            var channel = GetChannel(commonConfig);

            // Enable or disable runs before the settings change, and both calls read the same
            // body; a null or empty body was already rejected as a parsing error.
            AnalystService.EnableOrDisableAnalyst(channel, requestBody);
            AnalystService.ModifyAnalystSettings(commonConfig, channel, requestBody);
            return string.Empty;
        }

        protected SecChannel GetChannel(CommonConfig commonConfig)
        {
            // An empty channel id and an id absent from ChannelsConfig both answer not found, so
            // callers never get a null channel.
            if (_channelId == Guid.Empty)
                throw new RestNotFoundException("Channel ID should not be Guid.Empty");

            var channel = commonConfig.ChannelsConfig.GetChannel(_channelId);
            if (channel == null)
                throw new RestNotFoundException($"Camera with ID {_channelId} was not found");

            return channel;
        }
    }
}
