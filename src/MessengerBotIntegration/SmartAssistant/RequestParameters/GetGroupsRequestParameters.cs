/*
 * Parameters for listing groups, carrying an integer Portion and the inherited Module name.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetGroupsRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("Portion")]
		public int Portion;
	}
}
