using System;
using System.Collections.Generic;
using Gardalor.ClientServer.RawProcessors;

namespace Gardalor.ClientServer
{
	/// <summary>The parameters of a channel's raw request as its validator checks them (ChannelRequestProcessorBase).</summary>
	public static class RequestValidatorParameters
	{
		/// <summary>The request names its channel ("channelid", a GUID); else a ParameterParseException says what is wrong.</summary>
		public static void ValidateParameters(this RequestValidator validator, Dictionary<string, string> parameters)
		{
			string rawChannelId;
			if (!parameters.TryGetValue("channelid", out rawChannelId) || string.IsNullOrEmpty(rawChannelId))
				throw new ParameterParseException("Parameter 'channelid' is not presented");
			Guid channelId;
			if (!Guid.TryParse(rawChannelId, out channelId))
				throw new ParameterParseException("Error parsing channelid parameter");
		}
	}
}
