/*
 * Turns a flat list of detected object links into per-object tracks, then thins each track to a
 * few representative frames. TryGroupObjects partitions the links by source, splits each source at
 * time gaps, and then, within each gap-free run, chains per-timestamp frame sets into trajectories
 * by top-center distance. TrySplitGroups keeps the best color match plus spaced-out first, last
 * and middle frames. CountDuplicates is a diagnostic that reports repeated ids inside a group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Gardalor.Archiving;

internal class FrameGrouper
{
	public bool TryGroupObjects(List<FramePartLink> links,
		out List<List<FramePartLink>> groups)
	{
		try
		{
			groups = TrackGroupingHelpers.GroupBySourceId(links);
			// A null result from source grouping counts as success and leaves groups null.
			if (groups == null)
			{
				return true;
			}

			// Each stage builds a fresh list from the previous stage's output, and groups holds
			// only the latest stage.
			var sourceGroups = groups;
			groups = new List<List<FramePartLink>>();
			var sourceCount = sourceGroups.Count;
			for (var i = 0; i < sourceCount; i++)
			{
				var timestamps = GetTimestamps(sourceGroups[i]);
				var timeGroups = TrackMatching.SplitByTimeGaps(sourceGroups[i],
					timestamps, GroupingThresholds.TimeGap);
				var timeGroupCount = timeGroups.Count;
				for (var j = 0; j < timeGroupCount; j++)
				{
					groups.Add(timeGroups[j]);
				}
			}

			var timeSplitGroups = groups;
			groups = new List<List<FramePartLink>>();
			var count = timeSplitGroups.Count;
			for (var k = 0; k < count; k++)
			{
				// Links sharing a timestamp form one frame set. Trajectory chaining compares the
				// sets by their top-center points and by each set's first timestamp.
				var frameGroups = TrackGroupingHelpers.GroupByTimestamp(timeSplitGroups[k]);
				var centers = GetCenters(frameGroups);
				var frameTimestamps = GetTimestamps(frameGroups);
				var trajectoryGroups = TrackMatching.ChainGroupMatches(
					frameGroups, centers,
					frameTimestamps, GroupingThresholds.TrajectoryDistance);
				var trajectoryCount = trajectoryGroups.Count;
				for (var m = 0; m < trajectoryCount; m++)
				{
					groups.Add(trajectoryGroups[m]);
				}
			}
		}
		catch (Exception exception)
		{
			// Any failure in the pipeline discards partial groups, logs the error and reports
			// false.
			groups = null;
			ErrorLogger.LogError(exception,
				"Ошибка при группировке объектов.");
			return false;
		}

		return true;
	}

	public bool TrySplitGroups(
		ref List<List<FramePartLink>> groups)
	{
		// With nothing to split, groups is left untouched.
		if (groups is null || groups.Count == 0)
		{
			return false;
		}

		var result = new List<List<FramePartLink>>();
		var count = groups.Count;
		var selectedCount = 0;
		for (var i = 0; i < count; i++)
		{
			if (groups[i] != null && groups[i].Count > 0)
			{
				var objects = new List<FramePartLink>();
				var links = groups[i];
				// The best link is the first one with the smallest ColorDistance.
				var minColor = links.Min(x => x.ColorDistance);
				var best = links.First(link => link.ColorDistance.Equals(minColor));
				objects.Add(best);
				++selectedCount;
				if (links.Count > 1)
				{
					var lastIndex = links.Count - 1;
					var last = links[lastIndex];
					var first = links[0];
					// Extra frames are considered only when the span from the first to the last
					// position exceeds MinTimeSpacing.
					if (last.timestmp - first.timestmp > GroupingThresholds.MinTimeSpacing)
					{
						if ((first.timestmp - best.timestmp).Duration() >=
						    GroupingThresholds.MinTimeSpacing)
						{
							objects.Add(first);
							++selectedCount;
						}

						if ((last.timestmp - best.timestmp).Duration() >=
						    GroupingThresholds.MinTimeSpacing)
						{
							objects.Add(last);
							++selectedCount;
						}

						var lastAdded = first.timestmp;
						// This greedy pass keeps a middle link only if it lies at least
						// MinTimeSpacing from the previously kept middle link, the first, the last
						// and the best link. For example, with a spacing of 2 s, links at 0–5 s
						// and the best at 3 s, the result is 0, 3 and 5 s.
						for (var index = 1; index < lastIndex; ++index)
						{
							if (!ReferenceEquals(links[index], best))
							{
								var timestmp = links[index].timestmp;
								if ((timestmp - lastAdded).Duration() >= GroupingThresholds
									    .MinTimeSpacing &&
								    (timestmp - first.timestmp).Duration() >= GroupingThresholds
									    .MinTimeSpacing &&
								    (timestmp - last.timestmp).Duration() >= GroupingThresholds
									    .MinTimeSpacing &&
								    (timestmp - best.timestmp).Duration() >=
								    GroupingThresholds.MinTimeSpacing)
								{
									objects.Add(links[index]);
									++selectedCount;
									lastAdded = timestmp;
								}
							}
						}
					}
				}

				// The double only maps DateTime.Compare to -1, 0 or 1, giving chronological order.
				objects.Sort((left, right) =>
				{
					double packed = DateTime.Compare(left.timestmp, right.timestmp);
					return packed < 0.0 ? -1 : (packed > 0.0 ? 1 : 0);
				});
				result.Add(objects);
			}
		}

		// If every group was null or empty, nothing is selected, false is returned and the
		// caller's list stays as it was.
		var hasSelected = selectedCount > 0;
		if (selectedCount > 0)
		{
			groups = result;
		}

		return hasSelected;
	}

	public static int CountDuplicates(
		List<List<FramePartLink>> groups)
	{
		if (groups is null)
		{
			return 0;
		}

		var duplicateCount = 0;
		var groupCount = groups.Count;
		for (var i = 0; i < groupCount; i++)
		{
			if (groups[i] != null)
			{
				var itemCount = groups[i].Count;
				// Every pair is compared, so one id appearing three times counts as three
				// duplicates.
				for (var j = 0; j < itemCount - 1; j++)
				{
					var id = groups[i][j].id;
					for (var k = j + 1; k < itemCount; k++)
					{
						if (groups[i][k].id == id)
						{
							duplicateCount++;
							ErrorLogger.Warning(
								$"Группа {i} содержит одинаковые объекты {j} и {k}.");
						}
					}
				}
			}
		}

		return duplicateCount;
	}

	private static List<DateTime> GetTimestamps(
		List<FramePartLink> links)
	{
		return (from x in links
			select x.timestmp).ToList();
	}

	private static List<List<Point>> GetCenters(
		IReadOnlyList<List<FramePartLink>> groups)
	{
		if (groups is null)
		{
			return null;
		}

		var list = new List<List<Point>>();
		var count = groups.Count;
		for (var i = 0; i < count; i++)
		{
			var item = (from x in groups[i]
				select TrackGroupingHelpers.GetTopCenter(x.position)).ToList();
			list.Add(item);
		}

		return list;
	}

	/// <summary>
	/// Each group is represented by its first link's timestamp, which needs non-empty groups.
	/// </summary>
	private static List<DateTime> GetTimestamps(
		List<List<FramePartLink>> groups)
	{
		return (from x in groups
			select x[0].timestmp).ToList();
	}
}
