/*
 * Payload-free status event that passes false to its base, like the other non-error storage
 * events.
 */
using System;
using System.Runtime.InteropServices;

namespace FaceRecognition.Events
{
	[Serializable]
	[GardalorSerializable]
	[Guid("4870DFF4-BD79-4C6F-A23E-A9E24AAF950E")]
	public class StorageReplicationErrorFixedEvent : ServerStatusEvent
	{
		public StorageReplicationErrorFixedEvent()
			: base(false)
		{
		}
	}
}
