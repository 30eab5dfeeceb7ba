/*
 * Pairs points between frames by least total Euclidean distance and builds tracks from those
 * pairings. MatchPoints builds a distance matrix with the smaller point set as rows, pads it
 * square, negates it and passes it to SolveAssignment, a maximum-weight matcher, then maps rows
 * back to previous-point indices. LinkGroupsAcrossFrames calls MatchPoints on each pair of
 * consecutive groups and refuses links whose speed jumps against the track's average.
 * SplitByTimeGaps separately cuts a timed list at unusually long intervals.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public static class PointTracking
{
	private enum PointsListOrdering
	{
		Ordered,
		PrevMorePoints,
		CurrMorePoints
	}

	/// <summary>
	/// Kuhn-Munkres matching for the largest total weight: row and column labels always sum to at
	/// least each weight, a depth-first search over tight edges (label sum equals weight) looks for
	/// an unmatched column from a free row, and when none is reachable the labels shift by the
	/// smallest slack so a new tight edge appears. Only the row count is read, so the matrix must
	/// be square; a 0x0 matrix gives an empty array.
	/// </summary>
	public static int[] SolveAssignment(double[,] weights)
	{
		int size = weights.GetLength(0);
		if (size == 0)
		{
			return new int[0];
		}
		double[] rowLabels = new double[size];
		double[] columnLabels = new double[size];
		int[] rowMatch = new int[size];
		int[] columnMatch = new int[size];
		// rowSource marks visited rows with the matched column that reached them; columnParent
		// marks visited columns with the row that reached them.
		int[] rowSource = new int[size];
		int[] columnParent = new int[size];
		int[] stack = new int[size];
		for (int i = 0; i < size; i++)
		{
			rowLabels[i] = weights[i, 0];
			for (int j = 0; j < size; j++)
			{
				if (weights[i, j] > rowLabels[i])
				{
					rowLabels[i] = weights[i, j];
				}
			}
			columnLabels[i] = 0.0;
			rowMatch[i] = (columnMatch[i] = -1);
		}
		// matched grows only after an augmenting path; after a label shift the search restarts
		// from the same free row.
		for (int matched = 0; matched < size; )
		{
			int freeRow;
			for (freeRow = 0; rowMatch[freeRow] != -1; freeRow++)
			{
			}
			for (int index = 0; index < size; index++)
			{
				rowSource[index] = (columnParent[index] = -1);
			}
			rowSource[freeRow] = freeRow;
			int endColumn = -1;
			stack[0] = freeRow;
			int stackSize = 1;
			while (stackSize > 0)
			{
				int row = stack[--stackSize];
				for (int column = 0; column < size; column++)
				{
					if (Math.Abs(rowLabels[row] + columnLabels[column] - weights[row, column]) < 1E-08 && columnParent[column] == -1)
					{
						if (columnMatch[column] == -1)
						{
							endColumn = column;
							columnParent[endColumn] = row;
							stackSize = 0;
							break;
						}
						columnParent[column] = row;
						rowSource[columnMatch[column]] = column;
						stack[stackSize++] = columnMatch[column];
					}
				}
			}
			if (endColumn != -1)
			{
				// Flips the path: each parent row takes the column it reached, and rowSource gives
				// that row's old column for its own parent. Example: free row 2 reaches column 0
				// held by row 1, which reaches free column 3, so row 1 gets 3 and row 2 gets 0.
				int currentColumn = endColumn;
				while (true)
				{
					int parentRow = columnParent[currentColumn];
					rowMatch[parentRow] = currentColumn;
					columnMatch[currentColumn] = parentRow;
					if (parentRow == freeRow)
					{
						break;
					}
					currentColumn = rowSource[parentRow];
				}
				matched++;
				continue;
			}
			// Subtracting the smallest visited-row, unvisited-column slack from visited rows and
			// adding it to visited columns keeps visited tight edges tight and no label sum below
			// its weight.
			double delta = double.MaxValue;
			for (int r = 0; r < size; r++)
			{
				if (rowSource[r] != -1)
				{
					for (int c = 0; c < size; c++)
					{
						if (columnParent[c] == -1)
						{
							double slack = rowLabels[r] + columnLabels[c] - weights[r, c];
							if (slack < delta)
							{
								delta = slack;
							}
						}
					}
				}
			}
			for (int index = 0; index < size; index++)
			{
				if (rowSource[index] != -1)
				{
					rowLabels[index] -= delta;
				}
				if (columnParent[index] != -1)
				{
					columnLabels[index] += delta;
				}
			}
		}
		return rowMatch;
	}

	/// <summary>
	/// Entry [i, j] is the distance from from[i] to to[j]; null or empty input throws
	/// ArgumentException.
	/// </summary>
	public static double[,] ComputeDistanceMatrix(Point[] from, Point[] to)
	{
		if (from == null || to == null || from.Length == 0 || to.Length == 0)
		{
			throw new ArgumentException("Нулевое количество точек");
		}
		int fromCount = from.Length;
		int toCount = to.Length;
		double[,] distances = new double[fromCount, toCount];
		for (int i = 0; i < fromCount; i++)
		{
			for (int j = 0; j < toCount; j++)
			{
				distances[i, j] = (to[j] - from[i]).Length;
			}
		}
		return distances;
	}

	public static double[,] PadToSquare(double[,] matrix)
	{
		if (matrix == null || matrix.GetLength(0) == 0 || matrix.GetLength(1) == 0)
		{
			throw new ArgumentException("Нулевая матрица");
		}
		int rows = matrix.GetLength(0);
		int columns = matrix.GetLength(1);
		// A square input is returned as the same instance, not a copy.
		if (columns == rows)
		{
			return matrix;
		}
		int size = Math.Max(columns, rows);
		// A perfect matching uses each added row or column once, so the filler adds the same total
		// to every matching and does not change the choice; dividing by size + 1 keeps up to size
		// fillers summed below double.MaxValue.
		double filler = double.MaxValue / (size + 1);
		double[,] result = new double[size, size];
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				result[i, j] = matrix[i, j];
			}
		}
		if (size > rows)
		{
			for (int k = rows; k < size; k++)
			{
				for (int l = 0; l < columns; l++)
				{
					result[k, l] = filler;
				}
			}
		}
		else
		{
			for (int m = 0; m < rows; m++)
			{
				for (int n = columns; n < size; n++)
				{
					result[m, n] = filler;
				}
			}
		}
		return result;
	}

	private static int[] CreateUnassignedArray(int length)
	{
		int[] result = new int[length];
		for (int i = 0; i < length; i++)
		{
			result[i] = -1;
		}
		return result;
	}

	private static double[,] Negate(double[,] matrix)
	{
		int rows = matrix.GetLength(0);
		int columns = matrix.GetLength(1);
		double[,] result = new double[rows, columns];
		for (int i = 0; i < rows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				result[i, j] = -matrix[i, j];
			}
		}
		return result;
	}

	/// <summary>
	/// Result[i] is the current index matched to previous[i], minimising total distance; -1 appears
	/// only when previous has more points, and when it has fewer, the extra current points stay
	/// unmatched.
	/// </summary>
	public static int[] MatchPoints(Point[] previous, Point[] current)
	{
		if (previous == null || current == null || previous.Length == 0 || current.Length == 0)
		{
			throw new ArgumentException("Нулевое количество точек");
		}
		int previousCount = previous.Length;
		int currentCount = current.Length;
		PointsListOrdering ordering = PointsListOrdering.Ordered;
		if (previousCount < currentCount)
		{
			ordering = PointsListOrdering.PrevMorePoints;
		}
		else if (previousCount > currentCount)
		{
			ordering = PointsListOrdering.CurrMorePoints;
		}
		double[,] costs = null;
		switch (ordering)
		{
		case PointsListOrdering.Ordered:
		case PointsListOrdering.PrevMorePoints:
			costs = ComputeDistanceMatrix(previous, current);
			break;
		case PointsListOrdering.CurrMorePoints:
			costs = ComputeDistanceMatrix(current, previous);
			break;
		}
		costs = PadToSquare(costs);
		costs = Negate(costs);
		int[] assignment = SolveAssignment(costs);
		switch (ordering)
		{
		case PointsListOrdering.PrevMorePoints:
			// Real previous rows come first, so truncation drops only the dummy rows.
			Array.Resize(ref assignment, previousCount);
			break;
		case PointsListOrdering.CurrMorePoints:
		{
			// Rows were current points, so the result is inverted. Example: 3 previous, 2 current
			// and assignment [2, 0, 1] give [1, -1, 0].
			int[] reversed = CreateUnassignedArray(previousCount);
			for (int i = 0; i < currentCount; i++)
			{
				reversed[assignment[i]] = i;
			}
			assignment = reversed;
			break;
		}
		}
		return assignment;
	}

	public static List<List<T>> SplitByTimeGaps<T>(List<T> items, List<DateTime> times, double ratioThreshold)
	{
		if (items == null || items.Count == 0)
		{
			throw new ArgumentException("Нулевое количество объектов");
		}
		int count = items.Count;
		if (times.Count != count)
		{
			throw new ArgumentException("Несоответствие количества объектов и времен");
		}
		List<List<T>> groups = new List<List<T>>();
		// Fewer than three items, no positive interval, or a shortest-to-longest ratio at or above
		// ratioThreshold each return one group holding the input list itself.
		if (count < 3)
		{
			groups.Add(items);
			return groups;
		}
		TimeSpan[] intervals = new TimeSpan[count - 1];
		for (int i = 0; i < count - 1; i++)
		{
			intervals[i] = times[i + 1] - times[i];
		}
		TimeSpan maxInterval = TimeSpan.Zero;
		TimeSpan minInterval = maxInterval;
		// Every interval, the first one included, is used for min and max. Non-positive
		// intervals are skipped.
		for (int j = 0; j < count - 1; j++)
		{
			if (!(intervals[j] > TimeSpan.Zero))
			{
				continue;
			}
			if (minInterval == TimeSpan.Zero)
			{
				minInterval = intervals[j];
				maxInterval = minInterval;
			}
			else
			{
				if (intervals[j] < minInterval)
				{
					minInterval = intervals[j];
					continue;
				}
				if (intervals[j] > maxInterval)
				{
					maxInterval = intervals[j];
				}
			}
		}
		if (maxInterval == TimeSpan.Zero)
		{
			groups.Add(items);
			return groups;
		}
		if (!(minInterval.TotalMilliseconds / maxInterval.TotalMilliseconds < ratioThreshold))
		{
			groups.Add(items);
			return groups;
		}
		// The gap limit is the shortest interval over ratioThreshold, one tick lower so an
		// interval exactly at the limit splits too. Example: 40, 40, 400 ms with 0.5 give a ratio
		// of 0.1 and a limit near 80 ms, so four items split into [0, 1, 2] and [3].
		double gapThreshold = (minInterval - TimeSpan.FromTicks(1L)).TotalMilliseconds / ratioThreshold;
		List<T> currentGroup = new List<T>();
		currentGroup.Add(items[0]);
		for (int k = 1; k <= count; k++)
		{
			if (k == count || intervals[k - 1].TotalMilliseconds > gapThreshold)
			{
				if (currentGroup.Count > 0)
				{
					groups.Add(currentGroup);
				}
				if (k < count)
				{
					currentGroup = new List<T>();
					currentGroup.Add(items[k]);
				}
			}
			else
			{
				currentGroup.Add(items[k]);
			}
		}
		return groups;
	}

	/// <summary>
	/// objectGroups[i] and pointGroups[i] hold frame i's objects and their points at times[i]; each
	/// returned track lists objects, one per frame it was extended in. At least one group is
	/// needed, and every group needs a point, because MatchPoints throws on empty input.
	/// </summary>
	public static List<List<T>> LinkGroupsAcrossFrames<T>(List<List<T>> objectGroups, List<List<Point>> pointGroups, List<DateTime> times, double speedRatioThreshold)
	{
		int groupCount = objectGroups.Count;
		if (pointGroups.Count != groupCount)
		{
			throw new Exception("Несоответствие количества групп объектов и точек");
		}
		List<List<T>> tracks = new List<List<T>>();
		int firstCount = objectGroups[0].Count;
		// trackIndices maps positions in the previous points array to tracks; speedSums holds each
		// track's summed step speeds, averaged over trackLength - 1 steps.
		int[] trackIndices = new int[firstCount];
		List<double> speedSums = new List<double>(new double[firstCount]);
		for (int j = 0; j < firstCount; j++)
		{
			List<T> track = new List<T>();
			track.Add(objectGroups[0][j]);
			tracks.Add(track);
			trackIndices[j] = j;
		}
		// Refused previous points wait here with their tracks and join the next frame's previous
		// points.
		List<Point> pendingPoints = new List<Point>();
		List<int> pendingTracks = new List<int>();
		for (int groupIndex = 1; groupIndex < groupCount; groupIndex++)
		{
			if (objectGroups[groupIndex].Count != pointGroups[groupIndex].Count)
			{
				throw new Exception("Несоответствие количества объектов и точек в группе #" + groupIndex);
			}
			Point[] prevPoints = pointGroups[groupIndex - 1].ToArray();
			Point[] currPoints = pointGroups[groupIndex].ToArray();
			T[] currObjects = objectGroups[groupIndex].ToArray();
			if (pendingPoints.Count > 0)
			{
				int prevCount = prevPoints.Length;
				int pendingCount = pendingPoints.Count;
				Array.Resize(ref prevPoints, prevCount + pendingCount);
				Array.Resize(ref trackIndices, prevCount + pendingCount);
				for (int l = 0; l < pendingCount; l++)
				{
					prevPoints[prevCount + l] = pendingPoints[l];
					trackIndices[prevCount + l] = pendingTracks[l];
				}
				pendingPoints.Clear();
				pendingTracks.Clear();
			}
			int prevLength = prevPoints.Length;
			int currLength = currPoints.Length;
			int[] assignment = MatchPoints(prevPoints, currPoints);
			int[] matchedSource = CreateUnassignedArray(currLength);
			int[] nextTrackIndices = CreateUnassignedArray(currLength);
			double totalSeconds = (times[groupIndex] - times[groupIndex - 1]).TotalSeconds;
			if (totalSeconds <= 0.0)
			{
				throw new Exception("Недопустимое значение разницы времени для группы #" + groupIndex);
			}
			for (int m = 0; m < prevLength; m++)
			{
				int target = assignment[m];
				if (target < 0)
				{
					continue;
				}
				int trackIndex = trackIndices[m];
				double speed = (currPoints[target] - prevPoints[m]).Length / totalSeconds;
				double avgSpeed = speedSums[trackIndex];
				int trackLength = tracks[trackIndex].Count;
				// Tracks of one object or with zero summed speed skip the check. Example: three
				// objects with summed speed 2.0 average 1.0, so a step of 3.0 against threshold
				// 2.5 is refused.
				if (avgSpeed != 0.0 && trackLength > 1)
				{
					avgSpeed /= (double)(trackLength - 1);
					if (speed / avgSpeed >= speedRatioThreshold)
					{
						pendingPoints.Add(prevPoints[m]);
						pendingTracks.Add(trackIndex);
						continue;
					}
				}
				tracks[trackIndex].Add(currObjects[target]);
				speedSums[trackIndex] += speed;
				matchedSource[target] = m;
				nextTrackIndices[target] = trackIndex;
			}
			// Unlinked current points, including targets of refused links, each start a new track.
			for (int n = 0; n < currLength; n++)
			{
				if (matchedSource[n] >= 0)
				{
					continue;
				}
				int newTrackIndex = tracks.Count;
				tracks.Add(new List<T>());
				speedSums.Add(0.0);
				tracks[newTrackIndex].Add(currObjects[n]);
				nextTrackIndices[n] = newTrackIndex;
			}
			trackIndices = nextTrackIndices;
		}
		return tracks;
	}
}
