/*
 * Event payload that pairs newly indexed motion objects with their trajectories. The constructor
 * stores both lists, and read-only properties expose them to whoever handles the event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gardalor.Analysis;
using JetBrains.Annotations;
using Gardalor.RealTimeFrameProviding;
using CommonTools.Algorithms.Tracking;


namespace InteractiveSearch.Common.Events
{
	/// <summary>
	/// Carries freshly indexed objects and, optionally, their trajectories; Trajectories may be
	/// null.
	/// </summary>
	[Guid("EFBBE415-95E9-40BA-96A5-DE06F0D612CA")]
	[DistributeEventOnArchiveServer(false, true)]
	[Serializable]
	[GardalorSerializable]
	public class InteractiveSearchIndexesNotifyEvent : RawEvent
	{
		public InteractiveSearchIndexesNotifyEvent([NotNull] IReadOnlyList<IMotionObjectDescription> indexedObjects, [CanBeNull] IReadOnlyList<Trajectory> trajectories)
		{
			// Both lists are kept by reference rather than copied, and the constructor does not
			// check the NotNull contract.
			IndexedObjects = indexedObjects;
			Trajectories   = trajectories;
		}

		public IReadOnlyList<IMotionObjectDescription> IndexedObjects { get; }
		/// <summary>
		/// Nothing here requires this list to have the same count or order as IndexedObjects.
		/// </summary>
		public IReadOnlyList<Trajectory>               Trajectories   { get; }
	}
}
