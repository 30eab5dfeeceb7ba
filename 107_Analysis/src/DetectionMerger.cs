/*
 * Merges overlapping rectangle detections and grows seeded foreground and background regions over
 * a 3-byte-per-pixel image. MergeDetections sets marked detections aside, splits the rest into
 * parallel lists, and runs ClusterByOverlap on them. ClusterByOverlap ranks boxes by a same-id
 * overlap score, then keeps them greedily while dropping heavily overlapped lower-ranked ones.
 * GrowRegions spreads seed labels outward through a priority queue ordered by weighted colour
 * difference, and appends newly claimed pixels to the caller's foreground list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;


public static class DetectionMerger
{

	/// <summary>
	/// Zero is the default of a new short array, so every pixel in GrowRegions starts unlabeled.
	/// </summary>
	private const short Unlabeled = 0;

	/// <summary>
	/// Boundary and Queued are negative so that the labels[neighbor] &gt; 0 test matches only the
	/// seed labels.
	/// </summary>
	private const short Boundary = -1;

	private const short Queued = -2;

	private const short Foreground = 1;

	private const short Background = 2;

	/// <summary>
	/// This is about the square root of two, applied to diagonal steps.
	/// </summary>
	private const float DiagonalFactor = 1.41421354f;

	/// <summary>
	/// The three colour weights sum to 1.
	/// </summary>
	private const float RedWeight = 0.3f;

	private const float GreenWeight = 0.59f;

	private const float BlueWeight = 0.11f;

	private const double OverlapThreshold = 0.400000005960464549;

	/// <summary>
	/// Marked detections are returned unchanged and ahead of the merged ones. Each survivor of
	/// ClusterByOverlap is rebuilt through ClassTable.InvokeFactory and then gets its layer list
	/// back.
	/// </summary>
	public static List<DetectedObjectBase> MergeDetections(List<DetectedObjectBase> detections)
	{
		List<DetectedObjectBase> result = new List<DetectedObjectBase>();
		List<Rectangle> rectangles = new List<Rectangle>(detections.Count);
		List<int> ids = new List<int>(detections.Count);
		List<double> scores = new List<double>(detections.Count);
		List<List<LayerStack>> layers = new List<List<LayerStack>>(detections.Count);
		List<double> weights = new List<double>(detections.Count);
		foreach (DetectedObjectBase current in detections)
		{
			if (current.IsMarked)
			{
				result.Add(current);
			}
			else
			{
				// These five lists stay index-aligned, because ClusterByOverlap reorders and
				// filters them together.
				rectangles.Add(current.Bounds);
				ids.Add(current.Id);
				scores.Add(current.score);
				layers.Add(current.layers);
				weights.Add(current.weight);
			}
		}
		DetectionMerger.ClusterByOverlap(rectangles, ids, scores, OverlapThreshold, layers, weights);
		for (int i = 0; i < rectangles.Count; i++)
		{
			Rectangle rectangle = rectangles[i];
			DetectedObjectBase item = ClassTable.InvokeFactory(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height, weights[i], ids[i], scores[i]);
			item.layers = layers[i];
			result.Add(item);
		}
		return result;
	}

	/// <summary>
	/// Works on one group index per rectangle from RectangleClustering.ClusterIndices. For each
	/// group it records the id and rectangle of the highest-scoring member. The scores list is read
	/// but never changed.
	/// </summary>
	public static void KeepBestPerGroup(List<Rectangle> rectangles, List<int> ids, List<double> scores, double threshold)
	{
		int count = rectangles.Count;
		if (count == 0)
		{
			return;
		}
		List<int> groups = RectangleClustering.ClusterIndices<Rectangle>(rectangles, new RectangleClustering.EqPredicate<Rectangle>(RectangleClustering.RectanglesOverlap), threshold);
		Rectangle[] bestRectangles = new Rectangle[count];
		int[] bestIds = new int[count];
		for (int i = 0; i < count; i++)
		{
			// The value -1 marks a group slot that no rectangle has claimed yet.
			bestIds[i] = -1;
		}
		int kept = 0;
		for (int j = 0; j < count; j++)
		{
			if (bestIds[groups[j]] == -1 || scores[j] > scores[bestIds[groups[j]]])
			{
				bestIds[groups[j]] = ids[j];
				bestRectangles[groups[j]] = rectangles[j];
				kept++;
			}
		}
		rectangles.Clear();
		ids.Clear();
		// Rebuilding stops at the first slot that is still empty.
		for (int k = 0; k < kept; k++)
		{
			if (bestIds[k] == -1)
			{
				break;
			}
			if (scores[k] > 0.5)
			{
				rectangles.Add(bestRectangles[k]);
				ids.Add(bestIds[k]);
			}
		}
	}

	/// <summary>
	/// Reorders all five lists in place, keeping only the boxes that survive suppression, from the
	/// highest combined score to the lowest.
	/// </summary>
	public static void ClusterByOverlap(List<Rectangle> rectangles, List<int> ids, List<double> scores, double threshold, List<List<LayerStack>> layers, List<double> weights)
	{
		int count = rectangles.Count;
		if (count == 0)
		{
			return;
		}
		Rectangle[] rectangleArray = rectangles.ToArray<Rectangle>();
		int[] idArray = ids.ToArray<int>();
		List<LayerStack>[] layerArray = layers.ToArray<List<LayerStack>>();
		double[] weightArray = weights.ToArray<double>();
		double[] scoreArray = scores.ToArray<double>();
		// Each box starts from its own score and gains, for every other box with the same id,
		// overlap times that box's score divided by the larger area. For example, two same-id
		// boxes of area 100 overlapping by 50 with scores 0.8 and 0.6 end at 1.1 and 1.0.
		double[] accumulated = new double[count];
		// The overlap matrix is symmetric and filled once, so the suppression pass needs no
		// further intersections.
		int[,] overlaps = new int[count, count];
		for (int i = 0; i < count; i++)
		{
			accumulated[i] = scores[i];
			Rectangle rectangle = rectangleArray[i];
			for (int j = i - 1; j >= 0; j--)
			{
				Rectangle other = rectangleArray[j];
				int overlap = DetectionMerger.IntersectionArea(rectangle, other);
				overlaps[j, i] = overlap;
				overlaps[i, j] = overlap;
				if (idArray[i] == idArray[j])
				{
					int largerArea = Math.Max(GeometryHelpers2.Area(rectangle), GeometryHelpers2.Area(other));
					accumulated[i] += (double)overlap * scores[j] / (double)largerArea;
					accumulated[j] += (double)overlap * scores[i] / (double)largerArea;
				}
			}
		}
		// Sorts ascending, so the loop below walks from the end to visit the best box first.
		int[] order = DetectionMerger.SortedIndices(accumulated);
		// The arrays hold copies of the inputs, so the lists can be cleared and refilled in the
		// new order.
		rectangles.Clear();
		ids.Clear();
		layers.Clear();
		weights.Clear();
		scores.Clear();
		for (int k = count - 1; k >= 0; k--)
		{
			int best = order[k];
			if (best >= 0)
			{
				rectangles.Add(rectangleArray[best]);
				ids.Add(idArray[best]);
				layers.Add(layerArray[best]);
				weights.Add(weightArray[best]);
				scores.Add(scoreArray[best]);
				for (int m = k - 1; m >= 0; m--)
				{
					int candidate = order[m];
					if (candidate >= 0)
					{
						int smallerArea = Math.Min(GeometryHelpers2.Area(rectangleArray[candidate]), GeometryHelpers2.Area(rectangleArray[best]));
						// Suppression ignores ids. In the example above, an overlap of 50 is at
						// least 0.4 times the smaller area of 100, which is 40, so the box scoring
						// 1.0 is dropped.
						if ((double)overlaps[best, candidate] >= 0.4000000059604645 * (double)smallerArea)
						{
							// A value of -1 marks a suppressed entry, which both loops then skip.
							order[m] = -1;
						}
					}
				}
			}
		}
	}

	public static int IntersectionArea(Rectangle first, Rectangle second)
	{
		return GeometryHelpers2.Area(Rectangle.Intersect(first, second));
	}

	/// <summary>
	/// Array.Sort sorts the key array too, so the caller's values end up in ascending order
	/// alongside the returned indices.
	/// </summary>
	public static int[] SortedIndices(double[] values)
	{
		int[] indices = new int[values.Length];
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i] = i;
		}
		Array.Sort<double, int>(values, indices);
		return indices;
	}

	/// <summary>
	/// foreground and background hold flat indices into a width-by-height region whose top-left
	/// corner sits at (offsetX, offsetY) in pixels. When a pixel is claimed as foreground it is
	/// appended to the foreground list.
	/// </summary>
	public static void GrowRegions(int offsetX, int offsetY, int width, int height, int stride, byte[] pixels, List<int> foreground, List<int> background)
	{
		List<int> neighbors = new List<int>(8);
		List<int> neighborPixels = new List<int>(8);
		List<int> neighborDirections = new List<int>(8);
		int[] colOffsets;
		int[] rowOffsets;
		int[] pixelColOffsets;
		int[] pixelRowOffsets;
		DetectionMerger.BuildNeighborOffsets(width, stride, 3, out colOffsets, out rowOffsets, out pixelColOffsets, out pixelRowOffsets);
		int total = width * height;
		PriorityQueue queue = new PriorityQueue();
		PriorityQueueNode[] items = new PriorityQueueNode[total];
		short[] labels = new short[total];
		// The background seeds are written after the foreground seeds, so an index present in both
		// lists ends up as Background.
		for (int j = 0; j < foreground.Count; j++)
		{
			labels[foreground[j]] = Foreground;
		}
		for (int k = 0; k < background.Count; k++)
		{
			labels[background[k]] = Background;
		}
		for (int l = 0; l < foreground.Count; l++)
		{
			int row = foreground[l] / width;
			int col = foreground[l] % width;
			int pixelOffset = stride * (offsetY + row) + 3 * (offsetX + col);
			for (int direction = 0; direction < 8; direction++)
			{
				int neighbor = foreground[l] + colOffsets[direction] + rowOffsets[direction];
				// The column test stops horizontal moves from wrapping onto the next row. The
				// flat-index range test handles the top and bottom edges.
				if (col + colOffsets[direction] >= 0 && col + colOffsets[direction] < width && neighbor >= 0 && neighbor < total)
				{
					DetectionMerger.PushNeighbor(neighbor, pixelOffset, direction, queue, items, labels, pixels, pixelColOffsets, pixelRowOffsets);
				}
			}
		}
		for (int n = 0; n < background.Count; n++)
		{
			int row = background[n] / width;
			int col = background[n] % width;
			int pixelOffset = stride * (offsetY + row) + 3 * (offsetX + col);
			for (int direction = 0; direction < 8; direction++)
			{
				int neighbor = background[n] + colOffsets[direction] + rowOffsets[direction];
				if (col + colOffsets[direction] >= 0 && col + colOffsets[direction] < width && neighbor >= 0 && neighbor < total)
				{
					DetectionMerger.PushNeighbor(neighbor, pixelOffset, direction, queue, items, labels, pixels, pixelColOffsets, pixelRowOffsets);
				}
			}
		}
		while (queue.Count > 0)
		{
			// A pixel is settled when it leaves the queue. It takes the single seed label found
			// among its labeled neighbours, or Boundary if two different labels meet there.
			int current = queue.RemoveMin().Index;
			int row = current / width;
			int col = current % width;
			int pixelOffset = stride * (offsetY + row) + 3 * (offsetX + col);
			neighborDirections.Clear();
			neighbors.Clear();
			neighborPixels.Clear();
			short label = Queued;
			for (int direction = 0; direction < 8; direction++)
			{
				int neighbor = current + colOffsets[direction] + rowOffsets[direction];
				if (col + colOffsets[direction] >= 0 && col + colOffsets[direction] < width && neighbor >= 0 && neighbor < total)
				{
					if (labels[neighbor] > 0)
					{
						if (label == Queued)
						{
							label = labels[neighbor];
						}
						else if (label != labels[neighbor])
						{
							label = Boundary;
						}
					}
					else if (labels[neighbor] != Boundary)
					{
						neighbors.Add(neighbor);
						neighborPixels.Add(pixelOffset);
						neighborDirections.Add(direction);
					}
				}
			}
			// Boundary pixels do not spread, which keeps the two regions from growing through each
			// other.
			if (label != Boundary)
			{
				for (int q = 0; q < neighbors.Count; q++)
				{
					DetectionMerger.PushNeighbor(neighbors[q], neighborPixels[q], neighborDirections[q], queue, items, labels, pixels, pixelColOffsets, pixelRowOffsets);
				}
			}
			labels[current] = label;
			if (label == Foreground)
			{
				foreground.Add(current);
			}
		}
	}

	/// <summary>
	/// Directions run clockwise from the right neighbour, so the odd indices are the diagonals. The
	/// grid offsets use a row width in indices, while the pixel offsets use bytes and the stride.
	/// </summary>
	private static void BuildNeighborOffsets(int width, int stride, int bytesPerPixel, out int[] colOffsets, out int[] rowOffsets, out int[] pixelColOffsets, out int[] pixelRowOffsets)
	{
		colOffsets = new int[]
		{
			1,
			1,
			0,
			-1,
			-1,
			-1,
			0,
			1
		};
		rowOffsets = new int[]
		{
			0,
			width,
			width,
			width,
			0,
			-width,
			-width,
			-width
		};
		pixelColOffsets = new int[]
		{
			bytesPerPixel,
			bytesPerPixel,
			0,
			-bytesPerPixel,
			-bytesPerPixel,
			-bytesPerPixel,
			0,
			bytesPerPixel
		};
		pixelRowOffsets = new int[]
		{
			0,
			stride,
			stride,
			stride,
			0,
			-stride,
			-stride,
			-stride
		};
	}

	/// <summary>
	/// The cost is the weighted absolute BGR difference between the current pixel and its neighbour
	/// in the given direction. Bytes +2, +1 and +0 are read as red, green and blue.
	/// </summary>
	private static void PushNeighbor(int index, int pixelOffset, int direction, PriorityQueue queue, PriorityQueueNode[] items, short[] labels, byte[] pixels, int[] pixelColOffsets, int[] pixelRowOffsets)
	{
		int neighborOffset = pixelOffset + pixelColOffsets[direction] + pixelRowOffsets[direction];
		float distance = (float)Math.Abs((int)pixels[pixelOffset + 2] - (int)pixels[neighborOffset + 2]) * RedWeight + (float)Math.Abs((int)pixels[pixelOffset + 1] - (int)pixels[neighborOffset + 1]) * GreenWeight + (float)Math.Abs((int)pixels[pixelOffset] - (int)pixels[neighborOffset]) * BlueWeight;
		PriorityQueueNode item = new PriorityQueueNode(index, distance);
		if (direction % 2 == 1)
		{
			distance *= DiagonalFactor;
		}
		// Only unlabeled pixels are inserted. A pixel already queued is re-queued only when the
		// new cost is lower. Seeds, settled pixels and Boundary pixels are left alone.
		if (labels[index] == Unlabeled)
		{
			queue.Insert(item);
			items[index] = item;
			labels[index] = Queued;
			return;
		}
		if (labels[index] == Queued && distance < items[index].Value)
		{
			// items keeps each pixel's live node so it can be removed before its replacement is
			// inserted.
			queue.Remove(items[index]);
			items[index] = item;
			queue.Insert(item);
		}
	}
}
