/*
 * Splits the pixels of one moving object into a few colour clusters and keeps only the largest
 * ones. Both public methods read the object's pixel coordinates from its motionX and motionY
 * arrays and take each pixel's colour from a three-bytes-per-pixel buffer. Clusters grow greedily:
 * a pixel joins the best matching cluster if it is close enough in colour and position, and
 * otherwise starts a new one. Each method then reassigns pixels, merges similar clusters, drops
 * clusters that are tiny or small next to the two largest, and trims the list to at most four.
 * Clusters already in the caller's list are matched like new ones, and the list is edited in
 * place.
 */
using System;
using System.Collections.Generic;

using Gardalor.Analysis;

public class MotionPixelClusterer
{
	/// <summary>
	/// Greedy clustering by squared RGB distance and squared centroid distance, followed by
	/// pairwise merging through ClusterMath.MergeCluster that is gated by a lookup table.
	/// objectIndex is 1-based: object n is read from motionObjects[n - 1].
	/// </summary>
	public unsafe void ClusterMotionPixels(int objectIndex, ref List<ColorCluster> clusters, ref List<ColorCluster> otherClusters, int* labelMap, int* auxMap, double* weights, byte* mask, byte* rgb, short* shortData, int mode, MotionMap motionMap)
	{
		MotionObject motionObject = motionMap.motionObjects[objectIndex - 1];

		System.Windows.Rect rect = motionMap.motionObjects[objectIndex - 1].GetRect();
		int top = (int)rect.Top;
		int bottom = (int)rect.Bottom;
		int left = (int)rect.Left;
		int right = (int)rect.Right;
		// Compared against ColorDist's squared result, so a pixel can join a cluster only when its
		// Euclidean RGB distance to the cluster mean is under 90.
		double maxColorDistance = 90 * 90;
		// Integer arithmetic on the rectangle height only. A 40-pixel-tall object gives 1600 / 16
		// = 100, so a pixel must lie within 10 pixels of a centroid. A height under 4 gives 0, and
		// then no pixel passes the spatial test.
		double maxSpatialDistance = ((top - bottom) * (top - bottom)) / 16;

		int refineIterations = 0;

		// Pins the coordinate arrays for pointer access. Taking element 0 of an empty motionX or
		// motionY array throws before any clustering happens.
		fixed (short* motionX = &motionObject.motionX[0])
		{
			fixed (short* motionY = &motionObject.motionY[0])
			{
				int mergeCounter;
				for (int pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectIndex - 1].ObjectPixelsCount; pixelIndex++)
				{
					ColorCluster bestCluster = null;
					double bestColorDistance = double.MaxValue;
					double bestSpatialDistance = double.MaxValue;
					int px = motionX[pixelIndex];
					int py = motionY[pixelIndex];

					// Pixel (px, py) starts at byte (py * Width + px) * 3. For example, px = 10,
					// py = 2 and Width = 100 give offset 630, with the three channels at 630, 631
					// and 632.
					byte blue = rgb[(py * motionMap.Width + px) * 3 + 0];
					byte green = rgb[(py * motionMap.Width + px) * 3 + 1];
					byte red = rgb[(py * motionMap.Width + px) * 3 + 2];

					foreach (ColorCluster cluster in clusters)
					{
						double colorDistance = ColorDist((byte)cluster.bc, (byte)cluster.gc, (byte)cluster.rc, blue, green, red);

						double spatialDistance = SpatialDist(px, py, cluster.x, cluster.y);

						// A cluster replaces the current best only when it is strictly closer in
						// both colour and space. The result therefore depends on list order: a
						// cluster that is nearer in colour but farther away than an earlier one is
						// passed over.
						if (colorDistance < bestColorDistance && spatialDistance < bestSpatialDistance)
						{
							bestColorDistance = colorDistance;
							bestSpatialDistance = spatialDistance;
							bestCluster = cluster;
						}
					}

					// With an empty cluster list, bestCluster stays null, but both distances stay
					// at double.MaxValue. Control therefore reaches the else branch, and the null
					// is never dereferenced.
					if (bestColorDistance < maxColorDistance && bestSpatialDistance < maxSpatialDistance)
					{
						bestCluster.x1 += px;
						bestCluster.y1 += py;
						bestCluster.r1 += red;
						bestCluster.g1 += green;
						bestCluster.b1 += blue;
						bestCluster.clpix.Add(new PixelPoint(px, py));

						// The running sums x1, y1, r1, g1 and b1 are divided by the pixel count
						// after every addition. This keeps the centroid and mean colour current,
						// so later pixels are compared against the updated mean.
						bestCluster.x = bestCluster.x1 / bestCluster.clpix.Count;
						bestCluster.y = bestCluster.y1 / bestCluster.clpix.Count;
						bestCluster.sr = bestCluster.r = bestCluster.rc = bestCluster.r1 / bestCluster.clpix.Count;
						bestCluster.sg = bestCluster.g = bestCluster.gc = bestCluster.g1 / bestCluster.clpix.Count;
						bestCluster.sb = bestCluster.b = bestCluster.bc = bestCluster.b1 / bestCluster.clpix.Count;
					}
					else
					{
						// Starts a one-pixel cluster whose mean is the pixel itself. The merge
						// step below considers only clusters with active set.
						bestCluster = new ColorCluster();
						bestCluster.objix = objectIndex;
						bestCluster.mrg = -1;
						bestCluster.active = true;
						top = (int)rect.Top;
						bottom = (int)rect.Bottom;
						left = (int)rect.Left;
						right = (int)rect.Right;

						bestCluster.x1 = px;
						bestCluster.y1 = py;
						bestCluster.r1 = red;
						bestCluster.g1 = green;
						bestCluster.b1 = blue;
						bestCluster.clpix.Add(new PixelPoint(px, py));

						bestCluster.x = bestCluster.x1 / bestCluster.clpix.Count;
						bestCluster.y = bestCluster.y1 / bestCluster.clpix.Count;
						bestCluster.sr = bestCluster.r = bestCluster.rc = bestCluster.r1 / bestCluster.clpix.Count;
						bestCluster.sg = bestCluster.g = bestCluster.gc = bestCluster.g1 / bestCluster.clpix.Count;
						bestCluster.sb = bestCluster.b = bestCluster.bc = bestCluster.b1 / bestCluster.clpix.Count;

						clusters.Add(bestCluster);
					}
				}

				// Each pass clears every cluster's pixels and sums, reassigns pixels by colour
				// distance alone, and recomputes the means from the new sums.
				for (int iteration = 0; iteration < refineIterations; iteration++)
				{
					foreach (ColorCluster cluster in clusters)
					{
						cluster.clpix.Clear();
						cluster.x1 = 0; cluster.y1 = 0; cluster.r1 = 0; cluster.g1 = 0; cluster.b1 = 0;
					}

					for (int pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectIndex - 1].ObjectPixelsCount; pixelIndex++)
					{
						ColorCluster bestCluster = null;
						double bestColorDistance = double.MaxValue;
						int px = motionX[pixelIndex];
						int py = motionY[pixelIndex];

						byte blue = rgb[(py * motionMap.Width + px) * 3 + 0];
						byte green = rgb[(py * motionMap.Width + px) * 3 + 1];
						byte red = rgb[(py * motionMap.Width + px) * 3 + 2];

						foreach (ColorCluster cluster in clusters)
						{
							double colorDistance = ColorDist((byte)cluster.bc, (byte)cluster.gc, (byte)cluster.rc, blue, green, red);
							double spatialDistance = ColorDist((byte)px, (byte)py, 0, (byte)cluster.x, (byte)cluster.y, 0);

							if (colorDistance < bestColorDistance)
							{
								bestColorDistance = colorDistance;
								bestCluster = cluster;
							}
						}

						if (bestColorDistance < maxColorDistance)
						{
							bestCluster.x1 += px;
							bestCluster.y1 += py;
							bestCluster.r1 += red;
							bestCluster.g1 += green;
							bestCluster.b1 += blue;
							bestCluster.clpix.Add(new PixelPoint(px, py));
						}
						else
						{
							bestCluster = new ColorCluster();
							bestCluster.objix = objectIndex;
							bestCluster.mrg = -1;
							bestCluster.active = true;

							bestCluster.x1 = px;
							bestCluster.y1 = py;
							bestCluster.r1 = red;
							bestCluster.g1 = green;
							bestCluster.b1 = blue;
							bestCluster.clpix.Add(new PixelPoint(px, py));

							clusters.Add(bestCluster);
						}
					}
					foreach (ColorCluster cluster in clusters)
					{
						cluster.x = cluster.x1 / cluster.clpix.Count;
						cluster.y = cluster.y1 / cluster.clpix.Count;
						cluster.sr = cluster.r = cluster.rc = cluster.r1 / cluster.clpix.Count;
						cluster.sg = cluster.g = cluster.gc = cluster.g1 / cluster.clpix.Count;
						cluster.sb = cluster.b = cluster.bc = cluster.b1 / cluster.clpix.Count;
					}
				}

				// mergeCounter is not changed inside the loop, so the threshold bound alone ends
				// it. That gives 26 passes, for thresholds 28 through 53.
				mergeCounter = 100;

				double threshold = 28;
				while (mergeCounter > 2 && threshold <= 53)
				{
					for (int first = 0; first < clusters.Count; first++)
					{
						for (int second = first + 1; second < clusters.Count; second++)
						{
							// A pair is considered only when the LutClpMerge entry for the two
							// clusters' base-colour indices is at most 1. Each index is looked up
							// from the cluster's sr, sg and sb means.
							if (ClassifierParameters.LutClpMerge[ClassifierParameters.LRGBtoBaseColor[(int)clusters[first].sr, (int)clusters[first].sg, (int)clusters[first].sb], ClassifierParameters.LRGBtoBaseColor[(int)clusters[second].sr, (int)clusters[second].sg, (int)clusters[second].sb]] <= 1)
							{
								ColorCluster clusterA = clusters[first];
								ColorCluster clusterB = clusters[second];
								double mergeThreshold;
								// Compares the differences of the coordinate sums x1 and y1. When
								// the vertical difference is at least as large as the horizontal
								// one, the threshold is raised by a fifth, so 30 becomes 36.
								if (Math.Abs(clusterA.x1 - clusterB.x1) <= Math.Abs(clusterA.y1 - clusterB.y1))
								{
									mergeThreshold = threshold * 1.2;
								}
								else
								{ mergeThreshold = threshold; }

								// Both clusters must be active. Their mean colours, recomputed
								// from the sums and cast to byte, must score under half the
								// threshold in WeightedColorDistance (18 for the 36 above). Their
								// centroids must also fall within the squared spatial limit used
								// while seeding.
								if (clusterA.active && clusterB.active && ClusterMath.WeightedColorDistance((byte)(clusterA.r1 / clusterA.clpix.Count), (byte)(clusterA.g1 / clusterA.clpix.Count), (byte)(clusterA.b1 / clusterA.clpix.Count), (byte)(clusterB.r1 / clusterB.clpix.Count), (byte)(clusterB.g1 / clusterB.clpix.Count), (byte)(clusterB.b1 / clusterB.clpix.Count)) < mergeThreshold / 2
									&& (SpatialDist(clusterA.x, clusterA.y, clusterB.x, clusterB.y) < maxSpatialDistance))
									ClusterMath.MergeCluster(motionObject, clusterA, clusterB, first, second, labelMap, rect, motionMap.Width);
							}
						}
					}
					threshold++;
				}
			}
		}

		// Finds the pixel counts of the two largest active clusters in one pass; a new maximum
		// pushes the old one down to second place.
		int largestCount = 0;
		int secondLargestCount = 0;
		for (int index = 0; index < clusters.Count; index++)
		{
			ColorCluster cluster = clusters[index];
			if (cluster.active)
			{
				if (cluster.clpix.Count > largestCount)
				{
					secondLargestCount = largestCount;
					largestCount = cluster.clpix.Count;
				}
				else if (cluster.clpix.Count > secondLargestCount)
					secondLargestCount = cluster.clpix.Count;
			}
		}

		for (int index = 0; index < clusters.Count; index++)
		{
			ColorCluster cluster = clusters[index];
			// Empty clusters skip this recomputation, which avoids dividing by zero; they are then
			// removed by the size test below.
			if (cluster.clpix.Count > 0)
			{
				cluster.x = cluster.x1 / cluster.clpix.Count;
				cluster.y = cluster.y1 / cluster.clpix.Count;
				cluster.r = cluster.r1 / cluster.clpix.Count;
				cluster.g = cluster.g1 / cluster.clpix.Count;
				cluster.b = cluster.b1 / cluster.clpix.Count;
			}

			// Removes inactive clusters and any with fewer than 3 pixels, under 10% of the largest
			// or under 20% of the second largest. With counts 500, 300 and 40, the 40-pixel
			// cluster goes because 40 < 50. Decrementing index re-examines the element that
			// shifted into the removed slot.
			if (!cluster.active || cluster.clpix.Count < 3 || cluster.clpix.Count < (0.1 * largestCount) || cluster.clpix.Count < (0.2 * secondLargestCount))
			{
				clusters.RemoveAt(index);
				index--;
			}
		}

		int maxClusters = 4;

		// Removes the smallest cluster until at most four remain. Because the comparison is
		// strict, the first of several equally small clusters is the one removed.
		while (clusters.Count > maxClusters)
		{
			int smallest = 0;

			for (int index = 0; index < clusters.Count; index++)
			{
				if (clusters[smallest].clpix.Count > clusters[index].clpix.Count)
					smallest = index;
			}

			clusters.RemoveAt(smallest);
		}
	}

	/// <summary>
	/// Seeds clusters by base colour and proximity, then refines them with LumDist over five
	/// passes. The result goes to ColorClusterAnalyzer2.MergeClustersByColor before the same size
	/// filtering as ClusterMotionPixels. Here rgb is a managed array rather than a pointer.
	/// </summary>
	public unsafe void ClusterMotionPixelsByBaseColor(int objectIndex, ref List<ColorCluster> clusters, ref List<ColorCluster> otherClusters, int* labelMap, int* auxMap, double* weights, byte* mask, byte[] rgb, short* shortData, int mode, MotionMap motionMap)
	{
		MotionObject motionObject = motionMap.motionObjects[objectIndex - 1];

		System.Windows.Rect rect = motionMap.motionObjects[objectIndex - 1].GetRect();
		int top = (int)rect.Top;
		int bottom = (int)rect.Bottom;
		int left = (int)rect.Left;
		int right = (int)rect.Right;
		// Squared centroid limit with a floor of 5. A 40-pixel-tall object gives 1600 / 25 = 64, a
		// radius of 8 pixels. A 10-pixel-tall object gives 4, which is raised to 5.
		double maxSpatialDistance = Math.Max(5, ((top - bottom) * (top - bottom)) / 25);

		int refineIterations = 5;

		fixed (short* motionX = &motionObject.motionX[0])
		{
			fixed (short* motionY = &motionObject.motionY[0])
			{
				for (int pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectIndex - 1].ObjectPixelsCount; pixelIndex++)
				{
					ColorCluster bestCluster = null;
					double bestSpatialDistance = double.MaxValue;
					int px = motionX[pixelIndex];
					int py = motionY[pixelIndex];

					byte blue = rgb[(py * motionMap.Width + px) * 3 + 0];
					byte green = rgb[(py * motionMap.Width + px) * 3 + 1];
					byte red = rgb[(py * motionMap.Width + px) * 3 + 2];

					// During seeding, a pixel can only join a cluster whose BaseColorNum equals
					// this table entry for the pixel's colour.
					byte baseColor = ClassifierParameters.LRGBtoBaseColor[red, green, blue];

					foreach (ColorCluster cluster in clusters)
					{
						double spatialDistance = SpatialDist(px, py, cluster.x, cluster.y);

						if (cluster.BaseColorNum == baseColor && spatialDistance < bestSpatialDistance)
						{
							bestSpatialDistance = spatialDistance;
							bestCluster = cluster;
						}
					}

					// If no cluster matched, bestSpatialDistance is still double.MaxValue, and the
					// && stops before bestCluster is read. A cluster at 50000 pixels takes no
					// more, so further matching pixels start a new cluster.
					if (bestSpatialDistance < maxSpatialDistance && bestCluster.clpix.Count < 50000)
					{
						bestCluster.x1 += px;
						bestCluster.y1 += py;
						bestCluster.r1 += red;
						bestCluster.g1 += green;
						bestCluster.b1 += blue;
						bestCluster.clpix.Add(new PixelPoint(px, py));

						bestCluster.x = bestCluster.sx = bestCluster.x1 / bestCluster.clpix.Count;
						bestCluster.y = bestCluster.sy = bestCluster.y1 / bestCluster.clpix.Count;
						bestCluster.sr = bestCluster.r = bestCluster.rc = bestCluster.r1 / bestCluster.clpix.Count;
						bestCluster.sg = bestCluster.g = bestCluster.gc = bestCluster.g1 / bestCluster.clpix.Count;
						bestCluster.sb = bestCluster.b = bestCluster.bc = bestCluster.b1 / bestCluster.clpix.Count;
					}
					else
					{
						bestCluster = new ColorCluster();
						bestCluster.objix = objectIndex;
						bestCluster.mrg = -1;
						bestCluster.active = true;

						bestCluster.x1 = px;
						bestCluster.y1 = py;
						bestCluster.r1 = red;
						bestCluster.g1 = green;
						bestCluster.b1 = blue;
						bestCluster.clpix.Add(new PixelPoint(px, py));

						bestCluster.x = bestCluster.sx = bestCluster.x1 / bestCluster.clpix.Count;
						bestCluster.y = bestCluster.sy = bestCluster.y1 / bestCluster.clpix.Count;
						bestCluster.sr = bestCluster.r = bestCluster.rc = bestCluster.r1 / bestCluster.clpix.Count;
						bestCluster.sg = bestCluster.g = bestCluster.gc = bestCluster.g1 / bestCluster.clpix.Count;
						bestCluster.sb = bestCluster.b = bestCluster.bc = bestCluster.b1 / bestCluster.clpix.Count;
						// Only seeded clusters get BaseColorNum; clusters created during
						// refinement below do not set it.
						bestCluster.BaseColorNum = baseColor;

						clusters.Add(bestCluster);
					}
				}

				// Each pass clears the pixel lists and sums, reassigns every pixel and recomputes
				// the means, so pixels may move between clusters from one pass to the next.
				for (int iteration = 0; iteration < refineIterations; iteration++)
				{
					foreach (ColorCluster cluster in clusters)
					{
						cluster.clpix.Clear();
						cluster.x1 = 0; cluster.y1 = 0; cluster.r1 = 0; cluster.g1 = 0; cluster.b1 = 0;
					}

					for (int pixelIndex = 0; pixelIndex < motionMap.motionObjects[objectIndex - 1].ObjectPixelsCount; pixelIndex++)
					{
						ColorCluster bestCluster = null;
						double bestColorDistance = double.MaxValue;
						double bestSpatialDistance = double.MaxValue;
						int px = motionX[pixelIndex];
						int py = motionY[pixelIndex];

						byte blue = rgb[(py * motionMap.Width + px) * 3 + 0];
						byte green = rgb[(py * motionMap.Width + px) * 3 + 1];
						byte red = rgb[(py * motionMap.Width + px) * 3 + 2];

						foreach (ColorCluster cluster in clusters)
						{
							// Inactive clusters, which are those left empty by an earlier pass,
							// are skipped. A candidate must also lie within maxSpatialDistance,
							// and among the candidates the lowest LumDist wins.
							if (cluster.active)
							{
								double colorDistance = ClassifierParameters.LumDist((byte)cluster.sb, (byte)cluster.sg, (byte)cluster.sr, blue, green, red);
								double spatialDistance = SpatialDist(px, py, cluster.x, cluster.y);

								if (colorDistance < bestColorDistance && spatialDistance < maxSpatialDistance)
								{
									bestColorDistance = colorDistance;
									bestSpatialDistance = spatialDistance;
									bestCluster = cluster;
								}
							}
						}

						// A pixel joins an existing cluster only when its LumDist to that cluster
						// is below 1. Otherwise it seeds a new cluster, so the list can grow in
						// every pass.
						if (bestColorDistance < 1 && bestSpatialDistance < maxSpatialDistance)
						{
							bestCluster.x1 += px;
							bestCluster.y1 += py;
							bestCluster.r1 += red;
							bestCluster.g1 += green;
							bestCluster.b1 += blue;
							bestCluster.clpix.Add(new PixelPoint(px, py));
						}
						else
						{
							bestCluster = new ColorCluster();
							bestCluster.objix = objectIndex;
							bestCluster.mrg = -1;
							bestCluster.active = true;

							bestCluster.x1 = px;
							bestCluster.y1 = py;
							bestCluster.r1 = red;
							bestCluster.g1 = green;
							bestCluster.b1 = blue;
							bestCluster.clpix.Add(new PixelPoint(px, py));

							clusters.Add(bestCluster);
						}
					}
					foreach (ColorCluster cluster in clusters)
					{
						// A cluster that received no pixels this pass is deactivated instead of
						// being divided by zero, and it keeps its previous centroid and colour.
						if (cluster.clpix.Count == 0)
						{
							cluster.active = false;
						}
						else
						{
							cluster.x = cluster.sx = cluster.x1 / cluster.clpix.Count;
							cluster.y = cluster.sy = cluster.y1 / cluster.clpix.Count;
							cluster.sr = cluster.r = cluster.rc = cluster.r1 / cluster.clpix.Count;
							cluster.sg = cluster.g = cluster.gc = cluster.g1 / cluster.clpix.Count;
							cluster.sb = cluster.b = cluster.bc = cluster.b1 / cluster.clpix.Count;
						}
					}
				}

				// The clusters are passed here together with the frame size and the colour buffer,
				// after refinement and before the size filtering below.
				ColorClusterAnalyzer2.MergeClustersByColor(clusters, motionMap.Width, motionMap.Height, objectIndex, rgb, out List<List<ColorCluster>> mergedGroups);
			}
		}

		// The same search for the largest and second-largest counts as in ClusterMotionPixels,
		// over active clusters only.
		int largestCount = 0;
		int secondLargestCount = 0;
		for (int index = 0; index < clusters.Count; index++)
		{
			ColorCluster cluster = clusters[index];
			if (cluster.active)
			{
				if (cluster.clpix.Count > largestCount)
				{
					secondLargestCount = largestCount;
					largestCount = cluster.clpix.Count;
				}
				else if (cluster.clpix.Count > secondLargestCount)
					secondLargestCount = cluster.clpix.Count;
			}
		}

		for (int index = 0; index < clusters.Count; index++)
		{
			ColorCluster cluster = clusters[index];
			if (cluster.clpix.Count > 0)
			{
				cluster.x = cluster.x1 / cluster.clpix.Count;
				cluster.y = cluster.y1 / cluster.clpix.Count;
				cluster.r = cluster.r1 / cluster.clpix.Count;
				cluster.g = cluster.g1 / cluster.clpix.Count;
				cluster.b = cluster.b1 / cluster.clpix.Count;
			}

			// The same removal rule as above; clusters deactivated during refinement are dropped
			// here.
			if (!cluster.active || cluster.clpix.Count < 3 || cluster.clpix.Count < (0.1 * largestCount) || cluster.clpix.Count < (0.2 * secondLargestCount))
			{
				clusters.RemoveAt(index);
				index--;
			}
		}

		int maxClusters = 4;

		while (clusters.Count > maxClusters)
		{
			int smallest = 0;

			for (int index = 0; index < clusters.Count; index++)
			{
				if (clusters[smallest].clpix.Count > clusters[index].clpix.Count)
					smallest = index;
			}

			clusters.RemoveAt(smallest);
		}
	}

	/// <summary>
	/// Squared Euclidean distance between two byte triples, computed in int. The largest possible
	/// value is 3 * 255 * 255 = 195075, which fits without overflow.
	/// </summary>
	private static int ColorDist(byte x1, byte y1, byte z1, byte x2, byte y2, byte z2)
	{
		int diff = (x2 - x1);
		int partialSum = diff * diff;

		diff = (y2 - y1);
		int sum = partialSum + diff * diff;

		diff = (z2 - z1);

		return sum + diff * diff;
	}

	/// <summary>
	/// Returns the squared Euclidean distance between two points, without narrowing the
	/// coordinates.
	/// </summary>
	private static double SpatialDist(double x1, double y1, double x2, double y2)
	{
		double dx = x2 - x1;
		double dy = y2 - y1;
		return dx * dx + dy * dy;
	}

}
