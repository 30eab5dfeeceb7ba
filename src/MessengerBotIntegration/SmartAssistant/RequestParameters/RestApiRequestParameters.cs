/*
 * Abstract base giving each derived parameter type a Module string, serialized under the key
 * "Module".
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public abstract class RestApiRequestParameters
	{
		[JsonProperty("Module")]
		public string Module;
	}
}
