/*
 * Person-listing parameters with an integer Portion and the inherited Module;
 * GetPersonsByNameRequestParameters adds name filters.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetPersonsRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("Portion")]
		public int Portion;
	}
}
