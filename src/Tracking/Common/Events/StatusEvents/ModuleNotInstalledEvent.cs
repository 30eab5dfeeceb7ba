/*
 * Declares a sealed StatusEvent subtype with no fields, so raising it conveys only its type.
 */
using System;
using System.Runtime.InteropServices;
using Gardalor.RealTimeFrameProviding;

namespace Tracking.Common.Events.StatusEvents
{
	[GardalorSerializable]
	[Guid("4A9928B9-80AB-4998-9088-6FAB4E700AF0")]
	[Serializable]
	[DistributeEventOnArchiveServer(true, false)]
	public sealed class ModuleNotInstalledEvent : StatusEvent
	{
	}
}
