/*
 * Parameters for adding a person; PersonRecord is read and written under the JSON key
 * "FaceRecord", and Module is inherited.
 */
using System;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class AddPersonRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("FaceRecord")]
		public DetailedPersonDescription PersonRecord;
	}
}
