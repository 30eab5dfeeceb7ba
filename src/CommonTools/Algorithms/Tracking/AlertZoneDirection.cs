/*
 * Three direction choices for an alert zone, each with a Description attribute holding a
 * localization resource key for its text.
 */
using System;
using System.ComponentModel;

namespace CommonTools.Algorithms.Tracking
{
	[GardalorSerializable]
	[Serializable]
	public enum AlertZoneDirection
	{
		[Description("Common.Tracker.TrackerUtils.DescriptionBothDirection")]
		Both,
		[Description("Common.Tracker.TrackerUtils.DescriptionDirectionOne")]
		DirectionOne,
		[Description("Common.Tracker.TrackerUtils.DescriptionDirectionSecond")]
		DirectionSecond
	}
}
