/*
 * The only status event in these files that passes true to its base constructor; it carries no
 * payload.
 */
using System;
using System.Runtime.InteropServices;

namespace FaceRecognition.Events
{
	[Serializable]
	[GardalorSerializable]
	[Guid("77B80A23-8DB6-4D3F-8C53-A0AF67BF2EBF")]
	public class StorageReplicationErrorEvent : ServerStatusEvent
	{
		public StorageReplicationErrorEvent()
			: base(true)
		{
		}
	}
}
