/*
 * Writes one request body to two analyst modules. The base manager, built from the id given to
 * base, handles enable or disable and its own settings. A second manager, created here for another
 * module id, then gets the same settings. Get is inherited, so reads return only the base module's
 * settings.
 */
using System;
using Gardalor.Config;
using Gardalor.Rest.Exceptions;

namespace ConfigStorage.Rest.Configure
{
    internal class DualAnalystChannelResource : ChannelAnalystResourceBase
    {
        private readonly AnalystSettingsManager _analystParamsService;
        public DualAnalystChannelResource(Guid channelId) : base(channelId,  new Guid("BB3B38A2-22D4-41B1-A577-32F2CF109F2B"))
        {
            _analystParamsService = new AnalystSettingsManager(new Guid("F5F3730A-715B-402D-A660-EAAE2832A613"));
        }

        public override object Put(CommonConfig commonConfig, string requestBody)
        {
            if (string.IsNullOrEmpty(requestBody))
                throw new RestParsingException("Body is empty");

            var channel = GetChannel(commonConfig);

            AnalystService.EnableOrDisableAnalyst(channel, requestBody);
            AnalystService.ModifyAnalystSettings(commonConfig, channel, requestBody);
            _analystParamsService.ModifyAnalystSettings(commonConfig, channel, requestBody);
            return string.Empty;
        }
    }
}
