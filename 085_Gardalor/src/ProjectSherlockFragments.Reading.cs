using System;
using System.Collections.Generic;
using System.Linq;
using Gardalor.NewArchive;

/// <summary>
/// Written from its callers (issue 25, part arch25e): MediaReaderBase.FindFragments adds each file's stretch in time
/// order.
/// </summary>
partial class FragmentMerger
{
	/// <summary>
	/// Adds the fragment at the end of the list, joined with the last one (as JoinAdjacent joins them: the gap or
	/// overlap no more than toleranceSeconds) when both are of one type.
	/// </summary>
	public static void AddFragment(List<RecordFragment> fragments, RecordFragment fragment, double toleranceSeconds)
	{
		if (fragments.Count > 0)
		{
			var previous = fragments.Last();
			if (previous.FragmentType == fragment.FragmentType
				&& Math.Abs((previous.ToTimeUtc - fragment.FromTimeUtc).TotalSeconds) <= toleranceSeconds)
			{
				var end = fragment.ToTimeUtc > previous.ToTimeUtc ? fragment.ToTimeUtc : previous.ToTimeUtc;
				fragments[fragments.Count - 1] = new RecordFragment(previous.FromTimeUtc, end, previous.FragmentType);
				return;
			}
		}
		fragments.Add(fragment);
	}
}
