using System;
using System.Runtime.InteropServices;

namespace FaceRecognition.Events
{
	/// <summary>
	/// the schedule restoration of the database was begin
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	[Guid("E777F3D1-535C-406F-AFC2-96BDE3657217")]
	public class StorageReplicatingEvent : ServerStatusEvent
	{
		/// <summary>
		/// Passes false to the status-event base like the other non-error storage events; what the
		/// flag means is decided by the base class.
		/// </summary>
		public StorageReplicatingEvent()
			: base(false)
		{
		}
	}
}
