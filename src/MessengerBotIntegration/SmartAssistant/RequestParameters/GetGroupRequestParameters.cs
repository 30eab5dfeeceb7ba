/*
 * Parameters identifying one group by GroupId, plus the Module inherited from the base type.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetGroupRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("GroupId")]
		public Guid GroupId;
	}
}
