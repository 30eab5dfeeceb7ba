using System;

namespace Gardalor.NewArchive
{
	/// <summary>
	/// What a recorded fragment of the archive holds.
	/// </summary>
	public enum FragmentTypes
	{
		Video,
		Alarm,
		PreAlarm,
		MotionFragment,
		Complete,
		intact,
		Continuous,
	}

	/// <summary>
	/// A stretch of the archive recorded without a break, from FromTimeUtc to ToTimeUtc (UTC).
	/// </summary>
	public class RecordFragment
	{
		public readonly DateTime FromTimeUtc;
		public readonly DateTime ToTimeUtc;
		public readonly FragmentTypes FragmentType;

		public RecordFragment(DateTime fromTimeUtc, DateTime toTimeUtc, FragmentTypes fragmentType)
		{
			FromTimeUtc = fromTimeUtc;
			ToTimeUtc = toTimeUtc;
			FragmentType = fragmentType;
		}
	}
}
