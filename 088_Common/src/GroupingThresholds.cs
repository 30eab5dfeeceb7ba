using System;

/// <summary>
/// The limits by which FrameGrouper cuts the found frame parts of one camera into tracks (values chosen here, nothing
/// fixes them): a time gap ends a track when the shortest gap between frames is under TimeGap of the longest
/// (TrackMatching.SplitByTimeGaps), a frame joins a track when its speed is within TrajectoryDistance times the
/// track's mean speed (TrackMatching.ChainGroupMatches), and the frames kept of a track lie MinTimeSpacing apart.
/// </summary>
internal static class GroupingThresholds
{
	public const double TimeGap = 0.5;

	public const double TrajectoryDistance = 2.0;

	public static readonly TimeSpan MinTimeSpacing = TimeSpan.FromSeconds(1);
}
