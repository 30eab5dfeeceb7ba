/*
 * Wraps a list of push notifications under the JSON key "PushNotifications"; the list stays null
 * if that key is absent from the JSON.
 */
using System;
using System.Collections.Generic;
using MessengerBotIntegration.SmartAssistant.Types.RestTypes;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class SendPushNotificationsToUsersRequestParameters
	{
		[JsonProperty("PushNotifications")]
		public List<PushNotification> PushNotifications { get; set; }
	}
}
