/*
 * Parameters giving a person id and the groups to update for that person, plus the inherited
 * Module; the face client's UpdatePersonGroup receives the whole object.
 */
using System;
using System.Collections.Generic;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class UpdatePersonGroupRequestParameters : RestApiRequestParameters
	{
		[JsonProperty("PersonId")]
		public Guid PersonId;

		[JsonProperty("GroupsToUpdate")]
		public List<DetailedGroupDescription> GroupsToUpdate;
	}
}
