/*
 * Sealed status event with no data; only its type and Guid set it apart, and it carries the same
 * serialization and distribution attributes.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;


namespace InteractiveSearch.Common.Events.StatusEvents
{
	[Guid("1F0AC34D-CE04-4F75-AC1F-0ED6DB011EF8")]
	[DistributeEventOnArchiveServer(true, false)]
	[Serializable]
	[GardalorSerializable]
	public sealed class ModuleNotInstalledEvent : StatusEvent
	{
		public ModuleNotInstalledEvent()
		{
		}
	}
}
