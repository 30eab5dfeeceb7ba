/*
 * Parameters for a search of when a person was seen: person id, UTC time window, entry limit and a
 * last-appearance flag, all passed unchanged to PersonSearchService.FindPersonsAsync by
 * ShowWhenPersonSeenRequestProcessor.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class ShowWhenPersonSeenRequestParameters
	{
		[JsonProperty("PersonId")]
		public Guid PersonId { get; set; }
		[JsonProperty("StartTimeUtc")]
		public DateTime StartTimeUtc { get; set; }
		[JsonProperty("FinishTimeUtc")]
		public DateTime FinishTimeUtc { get; set; }
		[JsonProperty("MaxEntryCount")]
		public int MaxEntryCount { get; set; }

		[JsonProperty("SearchLastAppearance")]
		public bool SearchLastAppearance { get; set; }
	}
}
