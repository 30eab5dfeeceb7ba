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
		// 065's ArchiveFragmentUtils: the kinds of fragments whose overlaps it trims (an authenticated fragment, a
		// motion one, one of both), values of their own.
		Authenticity,
		Motion,
		Both,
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
