/*
 * Sealed status event with no data; its type and Guid alone identify it, and it carries the
 * serialization and distribution attributes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;


namespace InteractiveSearch.Common.Events.StatusEvents
{
	[Guid("96482849-D106-465D-B033-04BA3518BE69")]
	[DistributeEventOnArchiveServer(true, false)]
	[Serializable]
	[GardalorSerializable]
	public sealed class NnEngineNotInitializedEvent : StatusEvent
	{
		public NnEngineNotInitializedEvent()
		{
		}
	}
}
