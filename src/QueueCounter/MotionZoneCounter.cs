/*
 * Estimates the number of people in each zone not in standing mode from motion objects. Each
 * object's pixel count is scaled by the share of its bounding box inside the zone and divided by
 * frame area and by a human-size area. Standing-mode zones get -1, and no state is kept between
 * calls.
 */
using System.Collections.Generic;

using Gardalor;
using Gardalor.Analysis;
using System.Windows;

namespace QueueCounter
{
	public class MotionZoneCounter : ZoneAnalyzerBase
	{
		public MotionZoneCounter()
		{
			isEnabled = true;
		}

		public override int[] CountPerZone(ImageData frame, MotionMap motionMap,
			List<DetectZoneDef> zones, QueueCounterSettings settings)
		{
			var counts = new int[zones.Count];

			for (int j = 0; j < zones.Count; j++)
			{
				if (IsStandingZone(zones[j]))
				{
					Rect zone = zones[j].Zone;
					counts[j] = CountZoneObjects(motionMap, zone, settings);
				}
				else
				{
					counts[j] = -1;
				}
			}

			return counts;
		}


		/// <summary>
		/// True for zones with StandingPeopleMode off, so CountPerZone counts exactly those zones.
		/// </summary>
		public override bool IsStandingZone(DetectZoneDef zone)
		{
			if (!zone.StandingPeopleMode) return true;
			else return false;
		}


		public override int RequiredFrameCount
		{
			get { return -1; }
		}


		private static int CountZoneObjects(MotionMap motionMap, Rect zone, QueueCounterSettings settings)
		{
			int total = 0;
			Rect zoneOnPic = zone;
			// Converts the [0;1] zone into motion-map pixel coordinates so it can be intersected
			// with object bounds.
			zoneOnPic.Scale(motionMap.Width, motionMap.Height);
			foreach (MotionObject mo in motionMap.motionObjects)
			{
				total += EstimateObjectCount(motionMap.Width, motionMap.Height, mo, zoneOnPic, settings);
			}

			return total;
		}

		private static int EstimateObjectCount(int width, int height,
			MotionObject motionObject, Rect zoneOnPic, QueueCounterSettings settings)
		{
			double frameArea = width*height;
			Rect objectRect = MotionObjectGeometry.GetBounds(motionObject);
			double objectArea = objectRect.GetArea();
			// A zero-area bounding box would divide by zero below, so it contributes nothing.
			if (objectArea < double.Epsilon)
				return 0;
			objectRect.Intersect(zoneOnPic);
			if (objectRect == Rect.Empty)
				return 0;
			double overlapArea = objectRect.GetArea();
			double humanArea = settings.HumanRect.Width*settings.HumanRect.Height*0.6;
			// Human area is 60% of HumanRect; the cast truncates toward zero, so any estimate
			// below 1 contributes 0.
			int count = (int) (motionObject.ObjectPixelsCount*overlapArea/objectArea/frameArea/humanArea);
			return count;
		}
	}
}
