/*
 * Extends the person-listing parameters (Portion and Module) with name parts and a minimum match
 * ratio; LastName maps to the JSON key "SecondName".
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetPersonsByNameRequestParameters : GetPersonsRequestParameters
	{
		[JsonProperty("FirstName")]
		public string FirstName { get; set; }
		[JsonProperty("SecondName")]
		public string LastName { get; set; }
		[JsonProperty("Patronymic")]
		public string Patronymic { get; set; }
		[JsonProperty("MinMatchRatio")]
		public int MinMatchRatio { get; set; }
	}
}
