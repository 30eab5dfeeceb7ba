/*
 * Parameters identifying one person; PersonId travels in JSON under the key "FaceId".
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetPersonRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("FaceId")]
		public Guid PersonId;
	}
}
