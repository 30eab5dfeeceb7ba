/*
 * Carries an alert zone ID plus a TrackingAlertZone that is kept as serialized bytes. The Settings
 * property serializes the zone on set and deserializes it on every get, so each read returns a
 * fresh object.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events
{
	[GardalorSerializable]
	[Guid("2DCFE220-78A3-404B-8AA5-493533F64932")]
	[Serializable]
	[EventSource("86C4DA90-11F3-4EF6-9420-8EAEB1D565A0")]
	[EventSaveable(EventSaveMode.Inherited, "TrackingZone", EventGenerationFrequency.LowFrequency)]
	[DistributeEventOnArchiveServer(true, false)]
	public class TrackAlertZoneElementEvent : RawEvent
	{
		public TrackAlertZoneElementEvent()
		{
		}

		[EventFieldSaveableOrScenariesUsable(0, true)]
		public Guid AlertZoneID;

		/// <summary>
		/// Settings must be assigned before it is read, because a null array here makes the
		/// MemoryStream constructor throw.
		/// </summary>
		[EventFieldSaveableOrScenariesUsable(1, false)]
		byte[] serializedSettings;

		public TrackingAlertZone Settings
		{
			get
			{
				TrackingAlertZone value;
				using (var stream = new MemoryStream(serializedSettings))
				{
					value = BinarySerializer.Deserialize<TrackingAlertZone>(stream);
				}

				return value;
			}
			set
			{
				using (var stream = new MemoryStream())
				{
					BinarySerializer.Serialize(stream, value);
					stream.Position = 0;
						
					serializedSettings = stream.ToArray();
				}
			}
		}
	}
}
