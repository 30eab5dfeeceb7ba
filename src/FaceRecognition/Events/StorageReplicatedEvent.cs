using System;
using System.Runtime.InteropServices;

namespace FaceRecognition.Events
{
	/// <summary>
	/// the scheduled restoration of the database was done successfully
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("0A74BA42-72C6-485A-B816-C53B29ED26E8")]
	public class StorageReplicatedEvent : ServerStatusEvent
	{
		/// <summary>
		/// Raised when a scheduled restore completes; it carries no data beyond its type and the
		/// base-class state.
		/// </summary>
		public StorageReplicatedEvent()
			: base(false)
		{
		}
	}
}
