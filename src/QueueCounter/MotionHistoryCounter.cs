/*
 * Counts, per standing-mode zone, the moving objects whose rectangles touch that zone, using the
 * motion map given with each frame. CountPerZone creates one ZoneMotionHistory per zone on its
 * first call and passes each standing zone's history the frame time and motion map. The history
 * stores a snapshot of the overlapping object rectangles, and the zone's count is the number of
 * regions in the latest snapshot. Zones not in standing mode get -1.
 */
using System; 
using System.Collections.Generic; 

using Gardalor; 
using Gardalor.Analysis;
using System.Windows; 
 
namespace QueueCounter 
{ 
	// for "standing people" case 
	public class MotionHistoryCounter : ZoneAnalyzerBase 
	{ 
		public MotionHistoryCounter() 
		{ 
			isEnabled = true;
		} 
		 
		/// <summary>
		/// Holds one history per zone, matched by list position, and stays null until the first
		/// CountPerZone call.
		/// </summary>
		private List<ZoneMotionHistory> zoneHistories; 
		 
		// called on the first CountPerZone 
		public void InitializeHistories(
			List<DetectZoneDef> zones) 
		{ 
			zoneHistories = 
				new List<ZoneMotionHistory>(); 
			for (int f = 0; f < zones.Count; f++) 
			{ 
				ZoneMotionHistory history = new ZoneMotionHistory(); 
				history.SetZone(zones[f]); 
				zoneHistories.Add(history); 
			} 
		} 

		/// <summary>
		/// Passed to the history but never used there.
		/// </summary>
		TimeSpan historyWindow = new TimeSpan(0, 0, 0, 5); 
		public override int[] CountPerZone(ImageData frame,  
			MotionMap motionMap, List<DetectZoneDef> zones, QueueCounterSettings settings) 
		{ 
			// Later calls must pass the same zones in the same order, since index k picks history
			// k.
			if (zoneHistories == null) 
				InitializeHistories(zones); 
			var counts = new int[zones.Count]; 
			for (int k = 0; k < zones.Count; k++) 
			{ 
				if (IsStandingZone(zones[k])) 
				{ 
					counts[k] = CountZone(
						frame.Timestamp, 
						motionMap, zones[k], settings, zoneHistories[k], historyWindow); 
				} 
				else 
				{ 
					counts[k] = -1; 
				} 
			} 
			return counts; 
		}

		public override bool IsStandingZone(DetectZoneDef zone) 
		{ 
			if (zone.StandingPeopleMode) return true; 
			else return false; 
		} 
		 
		private int CountZone(DateTime timestamp, MotionMap motionMap,  
			DetectZoneDef zone, QueueCounterSettings settings,  
			ZoneMotionHistory history, TimeSpan window) 
		{ 
			history.RecordFrame(timestamp, motionMap, window); 
			// RecordFrame has just added a snapshot, so the list is never empty when the count is
			// read.
			int count = history.CountRecordedObjects(window); 
			return count; 
		} 
		 
		public override int RequiredFrameCount 
		{ 
			// Always throws, so callers must not read this property on this analyzer.
			get { throw new NotSupportedException(); } 
		} 
	} 
 
	internal class ZoneMotionHistory 
	{ 
		private DetectZoneDef zone; 
		 
		public void SetZone(DetectZoneDef zoneDef) 
		{ 
			zone = zoneDef; 
		}

		/// <summary>
		/// Holds only the regions that met this zone, oldest first.
		/// </summary>
		private List<MotionSnapshot> snapshots = 
			new List<MotionSnapshot>(); 
		 
		public void RecordFrame(DateTime timestamp, MotionMap motionMap,
			TimeSpan window) 
		{ 
			// Keeps at most 31 snapshots after adding; oldest is dropped first.
			if (snapshots.Count > 30) 
				snapshots.RemoveAt(0); 

			MotionSnapshot snapshot = new MotionSnapshot
			{
				Regions = new List<Rect>(), 
				Timestamp = timestamp 
			};

			for (int k = 0; k < motionMap.MotionObjectsCount; k++) 
			{ 
				Rect objectRect = motionMap.motionObjects[k].GetRect();
				// Converts pixel rectangles to relative coordinates to match zone rectangles.
				Rect relativeRect = new Rect(objectRect.Left / motionMap.Width, objectRect.Top / motionMap.Height, 
					objectRect.Width / motionMap.Width, objectRect.Height / motionMap.Height); 
				// The whole object rectangle is kept if it meets the zone at all; for example,
				// left 320 on a 640-wide map gives 0.5.
				if (relativeRect.IntersectsWith(zone.Zone)) 
				{ 
					snapshot.Regions.Add(relativeRect); 
				} 
			} 
			snapshots.Add(snapshot); 
		} 
		 
		public int CountRecordedObjects(TimeSpan window) 
		{ 
			// Reports the count from the newest snapshot.
			return snapshots[snapshots.Count - 1].Regions.Count; 
		} 
	} 
} 
