/*
 * Cleans up and refines motion-object masks held in a MotionMap. FillMotionHoles flood-fills each
 * object's grown bounding box from its border to find enclosed background and fills it. It also
 * copies RGB into the object's outer edge pixels from inner neighbours, rebuilds the object, and
 * then calls FillObjectInterior for a four-direction enclosure fill. FillMotionGaps fills row and
 * column gaps through a counter buffer that the caller keeps between calls. SelectDominantClusters
 * and RefineMotionObject replace an object's mask with the colour clusters that cover it, judged
 * by SelectClustersByCoverage. The interior-mask and erosion helpers work on standalone byte
 * masks.
 */
using Gardalor.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Drawing.Point;
using Rect = System.Windows.Rect;

public class MotionMaskProcessor
{
	/// <summary>
	/// Pixels of one colour cluster that lie on the mask, with Score set by SelectDominantClusters
	/// to that count divided by the cluster's full size.
	/// </summary>
	private class ScoredPixelGroup
	{
		public List<PixelPoint> Pixels;

		public double Score;

		public ScoredPixelGroup(List<PixelPoint> pixels, double score)
		{
			Pixels = pixels;
			Score = score;
		}
	}

	/// <summary>
	/// Expects objectMap to hold 0 for background and positive ids (list index + 1) in every box it
	/// visits, and the RGB image to use three bytes per pixel, row-major with stride width;
	/// negative values are temporary marks that are all turned back into 0 or ids before the object
	/// is rebuilt.
	/// </summary>
	public static void FillMotionHoles(MotionMap map, byte[] image)
	{
		try
		{
			List<MotionObject> motionObjects = map.motionObjects;
			short width = (short)map.Width;
			short height = (short)map.Height;
			int motionObjectsCount = map.MotionObjectsCount;
			for (short objectId = 1; objectId <= motionObjectsCount; objectId++)
			{
				// The box is the object's bounds grown by one pixel and clamped to the map, so a
				// background ring usually surrounds the object for the flood to start from.
				short top = (short)Math.Max(0, map.motionObjects[objectId - 1].MinY - 1);
				short left = (short)Math.Max(0, map.motionObjects[objectId - 1].MinX - 1);
				short bottom = (short)Math.Min(height - 1, map.motionObjects[objectId - 1].MaxY + 1);
				short right = (short)Math.Min(width - 1, map.motionObjects[objectId - 1].MaxX + 1);
				short[,] objectMap = map.motionObjectMap;
				LinkedList<Point> queue = new LinkedList<Point>();
				// Seeds the flood with each non-object pixel on the box border. Marks: -1 is
				// reached background, -2 an object pixel touching a reached pixel, -3 an edge
				// pixel already handled, and another object's id k is stored as -k-3 (id 2 becomes
				// -5), so any value below -3 is a reached foreign pixel whose id can be recovered.
				for (int row = top; row <= bottom; row++)
				{
					if (objectMap[row, left] != objectId)
					{
						queue.AddLast(new Point(left, row));
						if (objectMap[row, left] == 0)
						{
							objectMap[row, left] = -1;
						}
						else
						{
							objectMap[row, left] = (short)(-objectMap[row, left] - 3);
						}
					}
					if (objectMap[row, right] != objectId)
					{
						queue.AddLast(new Point(right, row));
						if (objectMap[row, right] == 0)
						{
							objectMap[row, right] = -1;
						}
						else
						{
							objectMap[row, right] = (short)(-objectMap[row, right] - 3);
						}
					}
				}
				// Starts at left + 1 and stops before right because the row loop already seeded
				// the corners.
				for (int col = left + 1; col < right; col++)
				{
					if (objectMap[top, col] != objectId)
					{
						queue.AddLast(new Point(col, top));
						if (objectMap[top, col] == 0)
						{
							objectMap[top, col] = -1;
						}
						else
						{
							objectMap[top, col] = (short)(-objectMap[top, col] - 3);
						}
					}
					if (objectMap[bottom, col] != objectId)
					{
						queue.AddLast(new Point(col, bottom));
						if (objectMap[bottom, col] == 0)
						{
							objectMap[bottom, col] = -1;
						}
						else
						{
							objectMap[bottom, col] = (short)(-objectMap[bottom, col] - 3);
						}
					}
				}
				// Breadth-first flood inside the box: it enters only unmarked (non-negative)
				// non-object pixels, so it cannot cross the object, and any background still 0
				// afterwards is enclosed by the object.
				while (queue.Count != 0)
				{
					int x = queue.First.Value.X;
					int y = queue.First.Value.Y;
					if (y > top && objectMap[y - 1, x] != objectId && objectMap[y - 1, x] >= 0)
					{
						queue.AddLast(new Point(x, y - 1));
						if (objectMap[y - 1, x] == 0)
						{
							objectMap[y - 1, x] = -1;
						}
						else
						{
							objectMap[y - 1, x] = (short)(-objectMap[y - 1, x] - 3);
						}
					}
					if (y < bottom && objectMap[y + 1, x] != objectId && objectMap[y + 1, x] >= 0)
					{
						queue.AddLast(new Point(x, y + 1));
						if (objectMap[y + 1, x] == 0)
						{
							objectMap[y + 1, x] = -1;
						}
						else
						{
							objectMap[y + 1, x] = (short)(-objectMap[y + 1, x] - 3);
						}
					}
					if (x > left && objectMap[y, x - 1] != objectId && objectMap[y, x - 1] >= 0)
					{
						queue.AddLast(new Point(x - 1, y));
						if (objectMap[y, x - 1] == 0)
						{
							objectMap[y, x - 1] = -1;
						}
						else
						{
							objectMap[y, x - 1] = (short)(-objectMap[y, x - 1] - 3);
						}
					}
					if (x < right && objectMap[y, x + 1] != objectId && objectMap[y, x + 1] >= 0)
					{
						queue.AddLast(new Point(x + 1, y));
						if (objectMap[y, x + 1] == 0)
						{
							objectMap[y, x + 1] = -1;
						}
						else
						{
							objectMap[y, x + 1] = (short)(-objectMap[y, x + 1] - 3);
						}
					}
					// Object pixels next to the current pixel become -2, which also keeps them out
					// of the flood.
					if (y > top && objectMap[y - 1, x] == objectId)
					{
						objectMap[y - 1, x] = -2;
					}
					if (y < bottom && objectMap[y + 1, x] == objectId)
					{
						objectMap[y + 1, x] = -2;
					}
					if (x > left && objectMap[y, x - 1] == objectId)
					{
						objectMap[y, x - 1] = -2;
					}
					if (x < right && objectMap[y, x + 1] == objectId)
					{
						objectMap[y, x + 1] = -2;
					}
					queue.RemoveFirst();
				}
				// Row fill: a still-zero pixel is claimed when its left neighbour is the object or
				// an edge pixel, and claimed pixels carry the run on, so in O 0 0 O both zeros are
				// filled.
				for (int row = top; row <= bottom; row++)
				{
					short previous = 0;
					for (int col = left; col <= right; col++)
					{
						if ((previous == objectId || previous == -2) && objectMap[row, col] == 0)
						{
							objectMap[row, col] = objectId;
						}
						previous = objectMap[row, col];
					}
				}
				// Restores the marks: -1 back to 0, values below -3 back to the other object's id
				// (-5 becomes 2), and each -2 edge pixel takes the colour of the first axis
				// neighbour still holding objectId, tried left, up, down, right, strictly inside
				// the box; setting it to -3 keeps it from serving as a colour source for later
				// edge pixels.
				for (int row = top; row <= bottom; row++)
				{
					for (int col = left; col <= right; col++)
					{
						if (objectMap[row, col] == -1)
						{
							objectMap[row, col] = 0;
						}
						else if (objectMap[row, col] < -3)
						{
							objectMap[row, col] = (short)(-objectMap[row, col] - 3);
						}
						else if (objectMap[row, col] == -2)
						{
							bool copied = false;
							for (int dx = -1; dx <= 1 && !copied; dx++)
							{
								for (int dy = -1; dy <= 1 && !copied; dy++)
								{
									// dy * dx == 0 together with dy != dx keeps only the four axis
									// neighbours.
									if (dy * dx == 0 && dy != dx && row + dy > top && row + dy < bottom && col + dx > left && col + dx < right && objectMap[row + dy, col + dx] == objectId)
									{
										// Byte offset of the pixel: for width 640, pixel (10, 2)
										// starts at (2 * 640 + 10) * 3 = 3870.
										int target = (row * width + col) * 3;
										int source = ((row + dy) * width + col + dx) * 3;
										image[target] = image[source];
										image[target + 1] = image[source + 1];
										image[target + 2] = image[source + 2];
										copied = true;
									}
								}
							}
							objectMap[row, col] = -3;
						}
					}
				}
				// Edge pixels rejoin the object here, and counting first lets the coordinate
				// arrays be sized exactly.
				int pixelCount = 0;
				for (int row = top; row <= bottom; row++)
				{
					for (int col = left; col <= right; col++)
					{
						if (objectMap[row, col] == -3)
						{
							objectMap[row, col] = objectId;
							pixelCount++;
						}
						else if (objectMap[row, col] == objectId)
						{
							pixelCount++;
						}
					}
				}
				short[] pixelsX = new short[pixelCount];
				short[] pixelsY = new short[pixelCount];
				int pixelIndex = 0;
				// Pixels are collected row by row, left to right, and replace the object at the
				// same list index.
				for (short row = top; row <= bottom; row++)
				{
					for (short col = left; col <= right; col++)
					{
						if (objectMap[row, col] == objectId)
						{
							pixelsX[pixelIndex] = col;
							pixelsY[pixelIndex] = row;
							pixelIndex++;
						}
					}
				}
				motionObjects[objectId - 1] = new MotionObject(pixelsX, pixelsY, width, height);
				FillObjectInterior(map, (short)(objectId - 1));
			}
		}
		catch (Exception ex)
		{
			// Any exception is logged and ends processing of the remaining objects; marks already
			// written in the current box stay in the map.
			ErrorLogger.LogError(ex, "Ошибка заполнения пустот маски движения");
		}
	}

	/// <summary>
	/// Uses the object's own bounding box, not grown, with local [x, y] arrays where 1 is an object
	/// pixel. Each scan writes 2 from one side up to the first object pixel, so a pixel left at 0
	/// in all four has object pixels above, below, left and right of it. Such a pixel is added only
	/// if the map still shows background, so other objects' pixels are kept. Example: the notch of
	/// a U shape is reached by the top scan and stays empty.
	/// </summary>
	private static void FillObjectInterior(MotionMap map, short objectIndex)
	{
		int minX = map.motionObjects[objectIndex].MinX;
		int maxX = map.motionObjects[objectIndex].MaxX;
		int minY = map.motionObjects[objectIndex].MinY;
		int maxY = map.motionObjects[objectIndex].MaxY;
		int width = maxX - minX + 1;
		int height = maxY - minY + 1;
		byte[,] leftScan = new byte[width, height];
		byte[,] rightScan = new byte[width, height];
		byte[,] topScan = new byte[width, height];
		byte[,] bottomScan = new byte[width, height];
		for (int i = 0; i < map.motionObjects[objectIndex].ObjectPixelsCount; i++)
		{
			int x = map.motionObjects[objectIndex].motionX[i] - minX;
			int y = map.motionObjects[objectIndex].motionY[i] - minY;
			leftScan[x, y] = rightScan[x, y] = topScan[x, y] = bottomScan[x, y] = 1;
		}
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				if (topScan[x, y] == 1)
				{
					break;
				}
				topScan[x, y] = 2;
			}
			for (int y = height - 1; y >= 0; y--)
			{
				if (bottomScan[x, y] == 1)
				{
					break;
				}
				bottomScan[x, y] = 2;
			}
		}
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				if (leftScan[x, y] == 1)
				{
					break;
				}
				leftScan[x, y] = 2;
			}
			for (int x = width - 1; x >= 0; x--)
			{
				if (rightScan[x, y] == 1)
				{
					break;
				}
				rightScan[x, y] = 2;
			}
		}
		List<short> addedX = new List<short>();
		List<short> addedY = new List<short>();
		for (int x = minX; x <= maxX; x++)
		{
			for (int y = minY; y <= maxY; y++)
			{
				if (leftScan[x - minX, y - minY] == 0 && rightScan[x - minX, y - minY] == 0 && topScan[x - minX, y - minY] == 0 && bottomScan[x - minX, y - minY] == 0 && map.motionObjectMap[y, x] == 0)
				{
					map.motionObjectMap[y, x] = (short)(objectIndex + 1);
					addedX.Add((short)x);
					addedY.Add((short)y);
				}
			}
		}
		map.motionObjects[objectIndex].AddMotionPixels(addedX.ToArray(), addedY.ToArray());
	}

	/// <summary>
	/// Indexes mask as [x, y] and treats only value 1 as foreground. The first pair of arrays is
	/// filled by scans along each column and the second by scans along each row, and only their sum
	/// is used. The result is 1 for mask pixels and for any pixel no scan reached, meaning
	/// foreground lies on all four sides of it along its row and column.
	/// </summary>
	public static byte[,] ComputeInteriorMask(byte[,] mask, int width, int height)
	{
		byte[,] topScan = new byte[width, height];
		byte[,] bottomScan = new byte[width, height];
		byte[,] leftScan = new byte[width, height];
		byte[,] rightScan = new byte[width, height];
		byte[,] result = new byte[width, height];
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				leftScan[i, j] = 2;
			}
			for (int j = height - 1; j >= 0; j--)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				rightScan[i, j] = 2;
			}
		}
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				topScan[i, j] = 2;
			}
			for (int i = width - 1; i >= 0; i--)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				bottomScan[i, j] = 2;
			}
		}
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (topScan[i, j] + bottomScan[i, j] + leftScan[i, j] + rightScan[i, j] == 0)
				{
					result[i, j] = 1;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Runs the same scans, but each reach adds 2, so a sum of at most 2 keeps pixels reached from
	/// at most one side. The notch of a U, reached only from its open side, sums to 2 and is kept.
	/// A pixel outside the shape's bounding box sums to at least 6.
	/// </summary>
	public static byte[,] ComputeRelaxedInteriorMask(byte[,] mask, int width, int height)
	{
		byte[,] topScan = new byte[width, height];
		byte[,] bottomScan = new byte[width, height];
		byte[,] leftScan = new byte[width, height];
		byte[,] rightScan = new byte[width, height];
		byte[,] result = new byte[width, height];
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				leftScan[i, j] = 2;
			}
			for (int j = height - 1; j >= 0; j--)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				rightScan[i, j] = 2;
			}
		}
		for (int j = 0; j < height; j++)
		{
			for (int i = 0; i < width; i++)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				topScan[i, j] = 2;
			}
			for (int i = width - 1; i >= 0; i--)
			{
				if (mask[i, j] == 1)
				{
					break;
				}
				bottomScan[i, j] = 2;
			}
		}
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				if (topScan[i, j] + bottomScan[i, j] + leftScan[i, j] + rightScan[i, j] <= 2)
				{
					result[i, j] = 1;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Per object, each row and column span between the first and last object pixel gives +1 to
	/// every non-object pixel in it, and +1 more if both neighbours along that axis are the object.
	/// A background pixel with a count of 2 or more is filled. The counters are reset to 0 as they
	/// are read, so the buffer stays clean for the next object and the next call.
	/// </summary>
	protected unsafe void FillMotionGaps(MotionMap map, short* objectMap, ref byte[] counters)
	{
		short x = 0;
		short first = 0;
		short y = 0;
		short last = 0;
		Rect rect = default(Rect);
		List<MotionObject> motionObjects = map.motionObjects;
		int index = 0;
		int rowOffset = 0;
		// The buffer is passed by ref so the caller keeps it; it is reallocated only when missing
		// or sized for another map, and a new array starts at zero.
		if (counters == null || counters.Length != map.Width * map.Height)
		{
			counters = new byte[map.Width * map.Height];
		}
		List<short> addedX = new List<short>();
		List<short> addedY = new List<short>();
		// objectMap is addressed flat as y * map.Width + x and must hold at least map.Width *
		// map.Height shorts with ids equal to list index + 1.
		fixed (byte* counter = &counters[0])
		{
			int motionObjectsCount = map.MotionObjectsCount;
			for (short objectId = 1; objectId <= motionObjectsCount; objectId++)
			{
				addedX.Clear();
				addedY.Clear();
				rect = motionObjects[objectId - 1].GetRect();
				// The loops below stop before Right and Bottom, treating them as exclusive.
				short top = (short)rect.Top;
				short bottom = (short)rect.Bottom;
				short left = (short)rect.Left;
				short right = (short)rect.Right;
				y = top;
				rowOffset = y * map.Width;
				// For each row of the box, the forward scan ends with last at the rightmost object
				// pixel and the backward scan ends with first at the leftmost; rows without object
				// pixels add nothing.
				while (y < bottom)
				{
					last = -1;
					x = left;
					index = rowOffset + x;
					while (x < right)
					{
						if (objectMap[index] == objectId)
						{
							last = x;
						}
						x++;
						index++;
					}
					first = -1;
					x = (short)(right - 1);
					index = rowOffset + x;
					while (x >= left)
					{
						if (objectMap[index] == objectId)
						{
							first = x;
						}
						x--;
						index--;
					}
					if (last != -1 && first != -1)
					{
						x = first;
						index = rowOffset + x;
						while (x <= last)
						{
							if (objectMap[index] != objectId)
							{
								counter[index]++;
								// Example: in O . O the middle pixel gets 1 for the span and 1 for
								// its two object neighbours, reaching 2 on the row pass alone; in
								// O . . O each gap pixel gets only 1 and needs a vertical span as
								// well.
								if (x - 1 >= first && x + 1 <= last && objectMap[index - 1] == objectId && objectMap[index + 1] == objectId)
								{
									counter[index]++;
								}
							}
							x++;
							index++;
						}
					}
					y++;
					rowOffset += map.Width;
				}
				// The column pass does the same vertically, stepping index by map.Width per row.
				x = left;
				while (x < right)
				{
					last = -1;
					y = top;
					index = map.Width * y + x;
					while (y < bottom)
					{
						if (objectMap[index] == objectId)
						{
							last = y;
						}
						y++;
						index += map.Width;
					}
					first = -1;
					y = (short)(bottom - 1);
					index = map.Width * y + x;
					while (y >= top)
					{
						if (objectMap[index] == objectId)
						{
							first = y;
						}
						y--;
						index -= map.Width;
					}
					if (last != -1 && first != -1)
					{
						y = first;
						index = map.Width * y + x;
						while (y <= last)
						{
							if (objectMap[index] != objectId)
							{
								counter[index]++;
								if (y - 1 >= first && y + 1 <= last && objectMap[index - map.Width] == objectId && objectMap[index + map.Width] == objectId)
								{
									counter[index]++;
								}
							}
							y++;
							index += map.Width;
						}
					}
					x++;
				}
				// Zeroing covers the whole box, which holds every cell incremented above since
				// first and last lie inside it. Only background cells are claimed, so another
				// object's pixels are never taken.
				y = top;
				rowOffset = y * map.Width;
				while (y < bottom)
				{
					x = left;
					index = rowOffset + x;
					while (x < right)
					{
						if (counter[index] >= 2 && objectMap[index] == 0)
						{
							objectMap[index] = objectId;
							addedX.Add(x);
							addedY.Add(y);
						}
						counter[index] = 0;
						x++;
						index++;
					}
					y++;
					rowOffset += map.Width;
				}
				// New pixels are appended to the existing object rather than rebuilding it.
				motionObjects[objectId - 1].AddMotionPixels(addedX.ToArray(), addedY.ToArray());
			}
		}
	}

	/// <summary>
	/// Returns 1 and replaces mask with the selected cluster pixels only when
	/// SelectClustersByCoverage reports 3; for any other outcome it returns -1 and leaves mask as
	/// it was.
	/// </summary>
	public static short SelectDominantClusters(byte[] image, ref byte[,] mask, short width, short height, int clusterThreshold, Rect bounds, string firstTag = "", string secondTag = "")
	{
		// The box and mean row count mask values above 0, while the cluster overlap below counts
		// only values equal to 1.
		double meanY = 0.0;
		int pixelCount = 0;
		short minX = width;
		short minY = height;
		short maxX = 0;
		short maxY = 0;
		for (short px = 0; px < width; px++)
		{
			for (short py = 0; py < height; py++)
			{
				if (mask[px, py] <= 0)
				{
					continue;
				}
				if (px < minX)
				{
					minX = px;
				}
				if (px > maxX)
				{
					maxX = px;
				}
				if (py < minY)
				{
					minY = py;
				}
				if (py > maxY)
				{
					maxY = py;
				}
				meanY += (double)py;
				pixelCount++;
			}
		}
		meanY /= (double)pixelCount;
		short originalMinY = minY;
		short originalMaxY = maxY;
		short boxWidth = (short)(maxX - minX + 1);
		short boxHeight = (short)(maxY - minY + 1);
		// The search area is the box grown by a third of its size on each side and clamped: a 30
		// by 12 box gains 10 columns and 4 rows per side.
		minX = (short)Math.Max(0, minX - boxWidth / 3);
		minY = (short)Math.Max(0, minY - boxHeight / 3);
		maxX = (short)Math.Min(width - 1, maxX + boxWidth / 3);
		maxY = (short)Math.Min(height - 1, maxY + boxHeight / 3);
		byte[,] searchArea = new byte[(int)width, (int)height];
		for (int col = minX; col <= maxX; col++)
		{
			for (int row = minY; row <= maxY; row++)
			{
				searchArea[col, row] = 1;
			}
		}
		List<ScoredPixelGroup> groups = new List<ScoredPixelGroup>();
		List<ColorCluster> clusters = ColorClusterAnalyzer.DetectClusters(image, searchArea, clusterThreshold, width, height, 1, bounds);
		byte[,] selected = new byte[(int)width, (int)height];
		foreach (ColorCluster cluster in clusters)
		{
			List<PixelPoint> insidePixels = new List<PixelPoint>();
			foreach (PixelPoint pixel in cluster.clpix)
			{
				if (mask[pixel.X, pixel.Y] == 1)
				{
					insidePixels.Add(pixel);
				}
			}
			// A cluster is kept when more than 20% of its pixels lie on the mask, and only those
			// pixels go into the group: 12 of 50 gives score 0.24 and is kept, while 10 of 50 is
			// dropped.
			if (insidePixels.Count != 0 && (double)insidePixels.Count / (double)cluster.clpix.Count > 0.2)
			{
				ScoredPixelGroup group = new ScoredPixelGroup(insidePixels, (double)insidePixels.Count / (double)cluster.clpix.Count);
				groups.Add(group);
			}
		}
		// Groups go in by descending score, and the height passed is maxY - minY of the box before
		// it was grown.
		byte selection = SelectClustersByCoverage(groups.OrderByDescending((ScoredPixelGroup group) => group.Score).ToArray(), meanY, pixelCount, (short)(originalMaxY - originalMinY), ref selected);
		if (selection == 3)
		{
			if (selection == 2)
			{
				return -1;
			}
			mask = selected;
			return 1;
		}
		return -1;
	}

	/// <summary>
	/// Returns 2 when the mean row of the selection cannot be brought within 10% of objectHeight of
	/// targetMeanY, 3 when it holds more than 90% of totalPixels, otherwise 0. Groups are first
	/// taken in order until their share reaches 0.69. Example: with 1000 pixels and groups of 500
	/// and 300 it stops at 0.8 with 800 selected, which yields 0 unless the drift step adds more.
	/// </summary>
	private static byte SelectClustersByCoverage(ScoredPixelGroup[] groups, double targetMeanY, int totalPixels, short objectHeight, ref byte[,] selected)
	{
		double coverage = 0.0;
		int i = 0;
		int selectedCount = 0;
		double sumY = 0.0;
		for (; i < groups.Length && coverage < 0.69; i++)
		{
			foreach (PixelPoint pixel in groups[i].Pixels)
			{
				selected[pixel.X, pixel.Y] = 1;
				sumY += (double)pixel.Y;
			}
			coverage += (double)groups[i].Pixels.Count / (double)totalPixels;
			selectedCount += groups[i].Pixels.Count;
		}
		// Drift step: the remaining groups are tried in order, and each is added only if it moves
		// the mean row closer to the target. A rejected group's sums are rolled back, and the step
		// stops once the deviation is within 10%.
		if (Math.Abs(sumY / selectedCount - targetMeanY) / objectHeight > 0.1)
		{
			double candidateSumY = sumY;
			int candidateCount = selectedCount;
			double deviation = Math.Abs(sumY / selectedCount - targetMeanY);
			for (; i < groups.Length && deviation / objectHeight > 0.1; i++)
			{
				foreach (PixelPoint pixel in groups[i].Pixels)
				{
					candidateSumY += (double)pixel.Y;
				}
				candidateCount += groups[i].Pixels.Count;
				if (Math.Abs(candidateSumY / candidateCount - targetMeanY) < deviation)
				{
					foreach (PixelPoint pixel in groups[i].Pixels)
					{
						selected[pixel.X, pixel.Y] = 1;
					}
					sumY = candidateSumY;
					selectedCount = candidateCount;
					deviation = Math.Abs(sumY / selectedCount - targetMeanY);
				}
				else
				{
					candidateSumY = sumY;
					candidateCount = selectedCount;
				}
			}
			if (deviation / objectHeight > 0.1)
			{
				return 2;
			}
		}
		if ((double)selectedCount / (double)totalPixels > 0.9)
		{
			return 3;
		}
		return 0;
	}

	/// <summary>
	/// Same as SelectClustersByCoverage except that the first loop keeps taking groups while the
	/// group's score exceeds 0.75 or coverage is under 0.5, so with descending scores every group
	/// above 0.75 is taken.
	/// </summary>
	private static byte SelectClustersByScore(ScoredPixelGroup[] groups, double targetMeanY, int totalPixels, short objectHeight, ref byte[,] selected)
	{
		double coverage = 0.0;
		int i = 0;
		int selectedCount = 0;
		double sumY = 0.0;
		for (; i < groups.Length && (groups[i].Score > 0.75 || coverage < 0.5); i++)
		{
			foreach (PixelPoint pixel in groups[i].Pixels)
			{
				selected[pixel.X, pixel.Y] = 1;
				sumY += (double)pixel.Y;
			}
			coverage += (double)groups[i].Pixels.Count / (double)totalPixels;
			selectedCount += groups[i].Pixels.Count;
		}
		if (Math.Abs(sumY / selectedCount - targetMeanY) / objectHeight > 0.1)
		{
			double candidateSumY = sumY;
			int candidateCount = selectedCount;
			double deviation = Math.Abs(sumY / selectedCount - targetMeanY);
			for (; i < groups.Length && deviation / objectHeight > 0.1; i++)
			{
				foreach (PixelPoint pixel in groups[i].Pixels)
				{
					candidateSumY += (double)pixel.Y;
				}
				candidateCount += groups[i].Pixels.Count;
				if (Math.Abs(candidateSumY / candidateCount - targetMeanY) < deviation)
				{
					foreach (PixelPoint pixel in groups[i].Pixels)
					{
						selected[pixel.X, pixel.Y] = 1;
					}
					sumY = candidateSumY;
					selectedCount = candidateCount;
					deviation = Math.Abs(sumY / selectedCount - targetMeanY);
				}
				else
				{
					candidateSumY = sumY;
					candidateCount = selectedCount;
				}
			}
			if (deviation / objectHeight > 0.1)
			{
				return 2;
			}
		}
		if ((double)selectedCount / (double)totalPixels > 0.9)
		{
			return 3;
		}
		return 0;
	}

	/// <summary>
	/// Builds a full-frame [x, y] mask of the object, lets SelectDominantClusters replace it, then
	/// rebuilds motionObject from the mask in column order (x outer). When the result is -1 the
	/// mask is unchanged and the object is still rebuilt from its own pixels. Only an empty mask
	/// returns -1 and leaves motionObject untouched.
	/// </summary>
	public static short RefineMotionObject(byte[] image, ref MotionObject motionObject, short width, short height, int clusterThreshold, string firstTag = "", string secondTag = "")
	{
		byte[,] mask = new byte[(int)width, (int)height];
		for (int j = 0; j < motionObject.ObjectPixelsCount; j++)
		{
			mask[(int)motionObject.motionX[j], (int)motionObject.motionY[j]] = 1;
		}
		short result = SelectDominantClusters(image, ref mask, width, height, clusterThreshold, motionObject.GetRect(), firstTag, secondTag);
		List<short> pixelsX = new List<short>();
		List<short> pixelsY = new List<short>();
		for (short x = 0; x < width; x++)
		{
			for (short y = 0; y < height; y++)
			{
				if (mask[(int)x, (int)y] == 1)
				{
					pixelsX.Add(x);
					pixelsY.Add(y);
				}
			}
		}
		if (pixelsX.Count == 0)
		{
			return -1;
		}
		motionObject = new MotionObject(pixelsX.ToArray(), pixelsY.ToArray(), width, height);
		return result;
	}

	/// <summary>
	/// Returns a mask over the object's bounding box where each object pixel with a background axis
	/// neighbour inside the box is cleared. Cleared pixels are first marked 2, which the source
	/// test skips since it acts only on 0, so one layer is removed and erosion does not cascade.
	/// Pixels on the box edge lose no neighbour outside it.
	/// </summary>
	private static byte[,] ErodeObjectMask(MotionObject motionObject)
	{
		byte[,] mask = new byte[(int)motionObject.ObjectWidth, (int)motionObject.ObjectHeight];
		for (int i = 0; i < motionObject.ObjectPixelsCount; i++)
		{
			mask[motionObject.motionX[i] - motionObject.MinX, motionObject.motionY[i] - motionObject.MinY] = 1;
		}
		for (int x = 0; x < (int)motionObject.ObjectWidth; x++)
		{
			for (int y = 0; y < (int)motionObject.ObjectHeight; y++)
			{
				if (mask[x, y] != 0)
				{
					continue;
				}
				for (int dx = -1; dx <= 1; dx++)
				{
					for (int dy = -1; dy <= 1; dy++)
					{
						if (Math.Abs(dx) + Math.Abs(dy) == 1 && x + dx >= 0 && x + dx < (int)motionObject.ObjectWidth && y + dy >= 0 && y + dy < (int)motionObject.ObjectHeight && mask[x + dx, y + dy] == 1)
						{
							mask[x + dx, y + dy] = 2;
						}
					}
				}
			}
		}
		for (int x = 0; x < (int)motionObject.ObjectWidth; x++)
		{
			for (int y = 0; y < (int)motionObject.ObjectHeight; y++)
			{
				if (mask[x, y] == 2)
				{
					mask[x, y] = 0;
				}
			}
		}
		return mask;
	}
}
