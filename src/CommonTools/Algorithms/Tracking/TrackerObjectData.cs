/*
 * Empty serializable base class that DetectionAndTrackingData extends with per-object attributes.
 */
using System;

namespace CommonTools.Algorithms.Tracking
{
	[GardalorSerializable]
	[Serializable]
	public class TrackerObjectData
	{
	}
}
