using System;

namespace Gardalor.RealTimeFrameProviding
{
	/// <summary>
	/// A record of motion in a channel's archive, from its start to its end (UTC): "motionfragments" reads these records
	/// of the motion archive and joins them into fragments (MotionFragmentMerger).
	/// </summary>
	[Serializable]
	[GardalorSerializable]
	public class MotionDetectedEvent : RawEvent
	{
		public DateTime StartMotionTimeUtc;

		public DateTime EndMotionTimeUtc;
	}
}
