using System;
using System.Collections.Generic;
using Gardalor.Config;

namespace Gardalor.ClientServer.RawProcessors
{
    /// <summary>The parameters a raw request's processor parses from its query, over the channels' configuration.</summary>
    public class Parameters
    {
        protected readonly IChannelsConfigReader ChannelsConfigReader;

        public Parameters(IChannelsConfigReader channelsConfigReader)
        {
            ChannelsConfigReader = channelsConfigReader;
        }

        /// <summary>A required time parameter ("dd.MM.yyyy H:mm:ss", with or without milliseconds; UTC).</summary>
        protected static void ParseTimestamp(Dictionary<string, string> parsedQueryParams, string name, ref DateTime value)
        {
            string rawValue;
            if (!parsedQueryParams.TryGetValue(name, out rawValue))
                throw new ParameterParseException(string.Format("Parameter \"{0}\" is required", name));
            if (!SymeZo.HttpRequestProcessorBase.TryParseDateTime(rawValue, out value))
                throw new ParameterParseException(string.Format("Parsing \"{0}\" parameter is failed", name));
        }
    }
}
