/*
 * Immutable parameters naming a camera and a moment in time, set only through the constructor,
 * with camel-case JSON keys and no inherited Module.
 */
using System;
using Newtonsoft.Json;

namespace MessengerBotIntegration.SmartAssistant.RequestParameters
{
	[Serializable]
	[GardalorSerializable]
	public class GetArchiveFragmentsRequestParameters
	{
		/// <summary>
		/// The value is stored as given; its DateTime Kind is neither checked nor converted to UTC.
		/// </summary>
		public GetArchiveFragmentsRequestParameters(DateTime requestedDateTimeUtc, Guid cameraId)
		{
			RequestedDateTimeUtc = requestedDateTimeUtc;
			CameraId = cameraId;
		}
		[JsonProperty("requestedDateTimeUtc")]
		public DateTime RequestedDateTimeUtc { get; }
		[JsonProperty("cameraId")]
		public Guid CameraId { get; }
	}
}
