/*
 * Counts people standing still in each standing-mode zone by comparing every frame with a learned
 * background frame and with an earlier sampled frame. CountPerZone first calls UpdateBackground,
 * which keeps one sample every five seconds in an eight-frame window. When the whole window is
 * motionless, it stores the latest frame as the background and then waits sixty seconds before
 * sampling for a new one. Once a background exists, CountChangedPixels counts changed pixels per
 * zone against both references. EvaluateZone turns those counts into a 0/1 value kept in a
 * per-zone history and reports whether enough recent values were 1. Zones are [0;1] rectangles,
 * and pixels are read as three bytes each with rows of width*3 bytes.
 */
using System; 
using System.Collections.Generic; 
using System.Drawing;

using Gardalor; 
using Gardalor.Analysis;
using System.Windows; 
 
namespace QueueCounter 
{ 
	public class BackgroundChangeCounter : ZoneAnalyzerBase 
	{ 
		public BackgroundChangeCounter() 
		{ 
			isEnabled = true;
			// Sliding window of up to eight sampled frames, oldest first.
			recentFrames = new List<ImageData>();
		}

		/// <summary>
		/// Stays null until the first quiet window is found; until then CountPerZone returns all
		/// zeros for every zone.
		/// </summary>
		private ImageData backgroundFrame;
		private List<ImageData> recentFrames; 
		/// <summary>
		/// One list of timed 0/1 values per zone, in the order of the zone list given on the first
		/// call.
		/// </summary>
		private List<List<TimedValue>> zoneHistories; 
		private int processedFrameCount; 

		private void InitializeHistories( 
			List<DetectZoneDef> zones) 
		{ 
			zoneHistories = 
				new List<List<TimedValue>>(); 
			foreach (DetectZoneDef zone in zones) 
				zoneHistories.Add(new List<TimedValue>()); 
		} 
		 
		/// <summary>
		/// Before any background exists only the 5-second spacing applies; afterwards sampling also
		/// pauses 60 seconds after the last background was taken.
		/// </summary>
		TimeSpan backgroundUpdateInterval = new TimeSpan(0, 0, 0, 60);
		TimeSpan frameSampleInterval = new TimeSpan(0, 0, 0, 5); 
		/// <summary>
		/// MinValue lets the very first frame pass both interval checks.
		/// </summary>
		DateTime lastBackgroundTime = DateTime.MinValue; 
		DateTime lastSampleTime = DateTime.MinValue;

		/// <summary>
		/// Returns one count per zone of pixels whose R, G or B channel differs from the reference
		/// by more than 25; a pixel inside overlapping zones is counted in each of them.
		/// </summary>
		private List<double> CountChangedPixels(
			ImageData current,
			ImageData reference, 
			List<DetectZoneDef> zones,
			string label,
			System.Drawing.Color color) 
		{ 
			byte threshold = 25; 

			var res = new List<double>(); 
			foreach (DetectZoneDef zoneDef in zones) 
			{ 
				res.Add(0); 
			}

			for (int y = 0; y < current.Size.Height; y++)
			{ 
				for (int x = 0; x < current.Size.Width; x++) 
				{ 
					double relX = (double) x/(double) current.Size.Width; 
					double relY = (double) y/(double) current.Size.Height;

					for (int q = 0; q < zones.Count; q++)
					{
						Rect zone = zones[q].Zone; 
						if (relX >= zone.Left && relX <= zone.Right && 
							relY >= zone.Top && relY <= zone.Bottom) 
						{ 
							// Example: pixel x=10, y=20 in a 640-wide image starts at byte
							// (20*640+10)*3 = 38430.
							int index = (y*current.Size.Width + x)*3; 
 
							byte currentR = current.Data[index]; 
							byte currentG = current.Data[index + 1]; 
							byte currentB = current.Data[index + 2]; 
 
							byte referenceR = reference.Data[index]; 
							byte referenceG = reference.Data[index + 1]; 
							byte referenceB = reference.Data[index + 2]; 
 
							// Bytes promote to int before subtracting, so differences range from
							// -255 to 255 without wrapping.
							if (Math.Abs(currentR - referenceR) > threshold || 
								Math.Abs(currentG - referenceG) > threshold || 
								Math.Abs(currentB - referenceB) > threshold)
							{
								res[q]++;
							}
						}
					} 
				} 
			}

			return res; 
		}

		/// <summary>
		/// Returns 1 when at least 1% of the pixels inside any zone changed by more than 25 in some
		/// channel, else 0; e.g. with 10,000 zone pixels, 99 changes give 0 and 100 give 1.
		/// </summary>
		private double GetChangeFlag(ImageData current, ImageData previous, 
			List<DetectZoneDef> zones) 
		{ 
			byte threshold = 25; 
			long changedPixels = 0L; 
			long zonePixels = 0L; 
 
			for (int y = 0; y < current.Size.Height; y++)
			{ 
				for (int x = 0; x < current.Size.Width; x++) 
				{ 
					double relX = (double)x / (double)current.Size.Width; 
					double relY = (double)y / (double)current.Size.Height;

					// Ensures a pixel in several zones adds to zonePixels once, while
					// changedPixels still grows once per containing zone.
					bool foundF = false; 
					for (int q = 0; q < zones.Count; q++) 
					{ 
						Rect zone = zones[q].Zone; 
						if (relX >= zone.Left && relX <= zone.Right && 
							relY >= zone.Top && relY <= zone.Bottom) 
						{ 
							if (!foundF) 
							{ 
								foundF = true; 
								zonePixels++; 
							} 
 
							int index = (y*current.Size.Width + x)*3; 
 
							byte currentR = current.Data[index]; 
							byte currentG = current.Data[index + 1]; 
							byte currentB = current.Data[index + 2]; 
 
							byte previousR = previous.Data[index]; 
							byte previousG = previous.Data[index + 1]; 
							byte previousB = previous.Data[index + 2]; 
 
							if (Math.Abs(currentR - previousR) > threshold || 
								Math.Abs(currentG - previousG) > threshold || 
								Math.Abs(currentB - previousB) > threshold) 
							{ 
								changedPixels++; 
							} 
						} 
					} 
				} 
			} 

			// With no pixel inside any zone both counts are 0, 0 < 0 is false and the flag is 1.
			if (changedPixels < zonePixels*0.01) return 0;

			return 1; 
		} 


		/// <summary>
		/// Fraction of consecutive frame pairs flagged as changed, or -1 with fewer than two
		/// frames; eight frames give seven pairs.
		/// </summary>
		private double GetAverageChange(List<ImageData> frames,
			List<DetectZoneDef> zones) 
		{ 
			if (frames.Count < 2) return -1; 

			double average = 0; 
			for (int h = 1; h < frames.Count; h++) 
			{ 
				average += GetChangeFlag(frames[h], frames[h - 1], zones);
			}

			average /= frames.Count-1;
			return average; 
		} 
 
		private void UpdateBackground(ImageData frame, 
			List<DetectZoneDef> zones) 
		{ 
			if (backgroundFrame != null) 
			{
				if (frame.Timestamp - lastBackgroundTime <
					backgroundUpdateInterval) return; 
			} 
			if (frame.Timestamp - lastSampleTime <
				frameSampleInterval) return; 
			// Updated only for accepted frames, so frames arriving every second produce a sample
			// about every fifth second.
			lastSampleTime = frame.Timestamp;
 
			// Keeps at most eight samples, spanning about 35 seconds at 5-second spacing.
			if (recentFrames.Count >= 8) 
				recentFrames.RemoveAt(0); 
			recentFrames.Add(frame); 
 
			if (recentFrames.Count < 8) return; 
 
			double averageChange = GetAverageChange(recentFrames, zones); 

			// With seven pairs one flagged pair already gives 1/7 ≈ 0.14, so a background is taken
			// only when no pair changed.
			if (averageChange >= 0 && averageChange < 0.01) 
			{ 
				backgroundFrame = new ImageData(frame); 
				// Restarts the 60-second wait before the next background attempt.
				lastBackgroundTime = frame.Timestamp; 
				
			} 
		} 

		public override int[] CountPerZone(ImageData frame,  
			MotionMap motionMap, List<DetectZoneDef> zones,  
			QueueCounterSettings settings) 
		{ 
			// Histories are built once, from the zone list of the first call.
			if (zoneHistories == null) InitializeHistories(zones); 
			processedFrameCount++; 
			UpdateBackground(frame, zones); 
			var counts = new int[zones.Count]; 
			// At least two samples are needed for the Count - 2 index below.
			if (backgroundFrame != null && recentFrames.Count > 1) 
			{

				// Reference is the sample before the newest one, which is the previous sample when
				// this frame was itself just sampled.
				List<double> changesList4Frame = CountChangedPixels(frame,
				recentFrames[recentFrames.Count - 2],
				zones, "fr", Color.Red);

				List<double> changesList4Bkg = CountChangedPixels(frame, backgroundFrame,
					zones, "bkg", Color.DodgerBlue);

				for (int j = 0; j < zones.Count; j++)
				{
					if (IsStandingZone(zones[j]))
					{
						counts[j] = EvaluateZone(

							changesList4Frame[j],
							changesList4Bkg[j],
							
							frame, 
							zones[j], j, settings);
					}
					else
					{
						counts[j] = -1;
					}

				}
			} 
			return counts;
		} 
 
		/// <summary>
		/// Value is 1 when over 20% of the zone differs from background but frame-to-frame change
		/// is under a quarter of that. Example: a 100x50 zone with 1500 background changes (0.3)
		/// and 300 frame changes (0.2) gives 1. Returns 1 once the history spans StandingPeopleTime
		/// and its average exceeds 1 - 0.5*sensitivity.
		/// </summary>
		private int EvaluateZone(double frameChange, double backgroundChange, ImageData frame, DetectZoneDef zone,
			int zoneIndex, QueueCounterSettings settings)
		{
			Rect zoneRect = zone.Zone;
			Rect zoneOnPic = new Rect(zoneRect.Left*frame.Size.Width, zoneRect.Top*frame.Size.Height,
				zoneRect.Width*frame.Size.Width, zoneRect.Height*frame.Size.Height);

			double HRatio = backgroundChange/(zoneOnPic.Width*zoneOnPic.Height);

			List<TimedValue> res = zoneHistories[zoneIndex];
			double val = 0;
			if (HRatio > 0.2 && frameChange/backgroundChange < 0.25)
				val = 1;
			else
				val = 0;
			res.Add(new TimedValue
			{
				Value = val,
				Timestamp = frame.Timestamp
			});

			DateTime t = frame.Timestamp;
			// res[0] is the oldest entry; until the history covers StandingPeopleTime the zone
			// reports 0 and nothing is trimmed.
			if (t - res[0].Timestamp < zone.StandingPeopleTime)
				return 0;
			// Strictly greater, so an entry exactly StandingPeopleTime old is kept.
			while (t - res[0].Timestamp > zone.StandingPeopleTime)
				res.RemoveAt(0);

			double sum = 0;
			for (int k = 0; k < res.Count; k++)
			{
				sum += res[k].Value;
			}
			// Sensitivity 1 needs more than half the values at 1, and 0.4 needs more than 80%.
			double s11 = -0.5*zone.StandingPeopleSensitivity + 1.0;

			if (sum/res.Count > s11)
				return 1;

			return 0;
		}

		public override bool IsStandingZone(DetectZoneDef zone)
		{
			if (zone.StandingPeopleMode) return true;
			else return false;
		}

		public override int RequiredFrameCount
		{
			get { throw new NotSupportedException(); }
		}

	} 
} 
