using System;
using System.ComponentModel;

namespace CommonTools.Algorithms.Tracking
{
	/// <summary>
	/// Description attributes hold localization keys for the type names.
	/// </summary>
	[GardalorSerializable]
	[Serializable]
	public enum AlertZoneType
	{
		[Description("Common.Tracker.TrackerUtils.DescriptionLineIntersection")]
		LineIntersection,
		[Description("Common.Tracker.TrackerUtils.DescriptionMovingInZone")]
		MovingInZone,
		[Description("Common.Tracker.TrackerUtils.DescriptionLongTimeZoneMoving")]
		LongTimeZoneMoving,
		/// <summary>The whole frame (the hard hat analyst's default alert zone).</summary>
		FullArea
	}
}
