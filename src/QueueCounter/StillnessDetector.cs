/*
 * Tracks how long each standing-mode zone has stayed nearly but not completely still, and reports
 * 1 once that time reaches the zone's StandingPeopleTime. Each call compares the frame with the
 * previous one, which is stored at the end of the call. The first call only creates per-zone
 * states and returns zeros. UpdateZoneState turns the squared RGB change inside the zone into a
 * rate per second. It normalizes the rate by previous-frame energy and zone fraction, then checks
 * it against sensitivity-dependent thresholds.
 */
using System; 
using System.Collections.Generic; 
 
using Gardalor; 
using Gardalor.Analysis;
using System.Windows; 
 
namespace QueueCounter 
{ 
	// for "standing people" case 
	public class StillnessDetector : ZoneAnalyzerBase 
	{ 
		public StillnessDetector() 
		{ 
			isEnabled = true;
		} 

		public override int RequiredFrameCount
		{
			get { return -1; }
		}

		public override bool IsStandingZone(DetectZoneDef zone)
		{
			return zone.StandingPeopleMode;
		}

		ZoneStandingState[] zoneStates;
		ImageData previousFrame;
		public override int[] CountPerZone(ImageData frame, 
			MotionMap motionMap, List<DetectZoneDef> zones, QueueCounterSettings settings) 
		{

			var counts = new int[zones.Count]; 



			// No previous frame exists yet, so every count stays 0, including non-standing zones.
			if (zoneStates == null)
			{
				zoneStates = CreateZoneStates(zones);
			}
			else
			{
				for (int j = 0; j < zones.Count; j++)
				{
					if (IsStandingZone(zones[j]))
					{
						UpdateZoneState(frame, zones[j], zoneStates[j]);
						if (zoneStates[j].StandingTime >= zones[j].StandingPeopleTime)
						{
							counts[j] = 1;
						}
					}
					else
					{
						counts[j] = -1;
					}
				}
			}

			// Becomes the reference for the next call's change rate.
			previousFrame = new ImageData(frame);
			return counts; 
		}



		void UpdateZoneState(ImageData frame, DetectZoneDef zone,
			ZoneStandingState state)
		{
			TimeSpan timeInterval = frame.Timestamp - previousFrame.Timestamp;

			double km = zone.Zone.Width * zone.Zone.Height;

			double sumFr = 0;
			double sumBkg = 0;

			int gWIdth = frame.Size.Width;
			int gHeight = frame.Size.Height;
			int gInterval = frame.Stride;

			// Example: width 640 and Left 0.25 give (639*0.25) = 159.75, truncated to 159; both
			// loop bounds are inclusive.
			int yMin = (int)((gHeight - 1) * zone.Zone.Top);
			int yMax = (int)((gHeight - 1) * zone.Zone.Bottom);
			int xMin = (int)((gWIdth - 1) * zone.Zone.Left);
			int xMax = (int)((gWIdth - 1) * zone.Zone.Right);

			for (int y = yMin; y <= yMax; y++)
			{
				for (int x = xMin; x <= xMax; x++)
				{
					// Rows are addressed through Stride, so padded rows are handled.
					int index = y * gInterval + x * 3;

					int br = previousFrame.Data[index];
					int bg = previousFrame.Data[index + 1];
					int bb = previousFrame.Data[index + 2];

					int fr = frame.Data[index] - br;
					int fg = frame.Data[index + 1] - bg;
					int fb = frame.Data[index + 2] - bb;

					double ff = br * br + bg * bg + bb * bb;
					double fff = fr * fr + fg * fg + fb * fb;

					sumBkg += ff;
					sumFr += fff;


				}

			}


			// Example: change energy 1% of previous energy, zone 0.1 of the image, 1 second apart
			// gives 0.01/0.1/1 = 0.1.
			double time2 = sumFr / sumBkg / km / timeInterval.TotalSeconds;

			double LTime;
			double HTime;
			GetThresholds(zone.StandingPeopleSensitivity, out LTime, out HTime);

			var isInRange = LTime <= time2 && time2 <= HTime;
			var isUnderRange = time2 < LTime;

			// In range builds standing time, under range keeps it only while already standing and
			// accrues unstable time, and over range resets everything.
			if (isInRange)
			{
				state.IsStanding = true;
				state.StandingTime += timeInterval;
				state.UnstableTime = TimeSpan.FromSeconds(0);
			}
			else if (isUnderRange)
			{
				state.UnstableTime += timeInterval;
				if (state.IsStanding)
				{
					state.StandingTime += timeInterval;
				}
			}
			else
			{
				state.IsStanding = false;
				state.StandingTime = TimeSpan.FromSeconds(0);
				state.UnstableTime = TimeSpan.FromSeconds(0);
			}

			// && binds tighter than ||: with no upper threshold any unstable time resets the zone,
			// otherwise unstable time must reach a fifth of StandingPeopleTime, e.g. 12 s for 60
			// s.
			if (HTime == double.MaxValue && state.UnstableTime.TotalSeconds > 0
					|| state.UnstableTime >= GetUnstableTimeLimit(zone.StandingPeopleTime))
			{
				state.IsStanding = false;
				state.StandingTime = TimeSpan.FromSeconds(0);
			}
			
			state.ChangeRatio = time2;
		}

		private TimeSpan GetUnstableTimeLimit(TimeSpan standingTime)
		{
			var seconds = standingTime.TotalSeconds;
			return TimeSpan.FromSeconds(seconds / 5.0);
		}

		private static readonly double LowThreshold = 0.02;
		private static readonly double HighThreshold = 0.3;
		private static readonly double Steepness = Math.E;


		/// <summary>
		/// Sensitivity near 0 keeps only the 0.3 upper bound and near 1 only the 0.02 lower bound.
		/// Otherwise both scale by e^(-e*(s-0.5)): 0.5 gives 0.02 and 0.3, and 0.75 gives k ≈
		/// 0.507, about 0.0101 and 0.152.
		/// </summary>
		private void GetThresholds(double sensitivity,  
			out double low, out double high) 
		{ 
			if (Math.Abs(sensitivity - 1) < 0.01) 
			{ 
				low = LowThreshold; 
				high = double.MaxValue; 
			} 
			else if (Math.Abs(sensitivity) < 0.01) 
			{ 
				low = 0; 
				high = HighThreshold; 
			} 
			else 
			{ 
				double k = Math.Exp(-Steepness * (sensitivity - 0.5)); 
				low = LowThreshold * k; 
				high = HighThreshold * k; 
			} 
		} 
		  
		private ZoneStandingState[] CreateZoneStates(List<DetectZoneDef> zones) 
		{ 
			int count = zones.Count; 
			ZoneStandingState[] states = new ZoneStandingState[count]; 
			for (int h = 0; h < count; h++) 
			{ 
				states[h] = CreateZoneState(zones[h]); 
			} 
			return states; 
		} 
		 
		private ZoneStandingState CreateZoneState(DetectZoneDef zone) 
		{ 
			var state = new ZoneStandingState(); 
			return state; 
		}
	} 
 
	/// <summary>
	/// Per-zone counters mutated in place by UpdateZoneState; ChangeRatio holds the latest computed
	/// rate.
	/// </summary>
	internal class ZoneStandingState  
	{
		public double ChangeRatio;
		public bool IsStanding; 
		public TimeSpan StandingTime;
		public TimeSpan UnstableTime;
	} 
 
	public class FramePair  
	{ 
		public ImageData FrameImage; 
		public MotionMap MotionInfo; 
	} 
} 
