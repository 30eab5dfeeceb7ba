using System;

namespace Gardalor.ClientServer.RawProcessors.MotionFragments
{
	/// <summary>
	/// A stretch of a channel's archive with motion: the motion records that follow one another within the merge
	/// tolerance, joined by MotionFragmentMerger ("motionfragments").
	/// </summary>
	public class MotionFragment
	{
		public Guid ChannelId { get; set; }

		public DateTime StartTimeUtc { get; set; }

		public DateTime EndTimeUtc { get; set; }
	}
}
