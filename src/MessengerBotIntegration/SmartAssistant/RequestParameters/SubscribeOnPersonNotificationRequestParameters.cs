/*
 * Parameters for subscribing a user to a person's notifications; FaceRecognitionModuleName maps to
 * the JSON key "ModuleName", and Device describes the mobile device to register for push.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class SubscribeOnPersonNotificationRequestParameters
	{
		[JsonProperty("PersonId")]
		public Guid PersonId { get; set; }
		[JsonProperty("SmartAssistantUserId")]
		public Guid SmartAssistantUserId { get; set; }
		[JsonProperty("ModuleName")]
		public string FaceRecognitionModuleName { get; set; }
		[JsonProperty("Device")]
		public PushDeviceDescriptor Device { get; set; }
	}
}
