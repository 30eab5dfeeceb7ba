/*
 * Declares a sealed StatusEvent subtype without fields, so the event type itself is all it carries
 * to receivers.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events.StatusEvents
{
	[GardalorSerializable]
	[Guid("48B67819-52FE-44C5-83CA-F88E10DB03EC")]
	[Serializable]
	[DistributeEventOnArchiveServer(true, false)]
	public sealed class NnEngineNotInitializedEvent : StatusEvent
	{
	}
}
