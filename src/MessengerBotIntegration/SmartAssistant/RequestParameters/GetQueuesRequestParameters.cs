/*
 * Parameters for queue lookup, holding a ChannelId string as well as the inherited Module name.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetQueuesRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("ChannelId")]
		public string ChannelId;
	}
}
