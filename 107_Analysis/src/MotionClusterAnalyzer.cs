/*
 * Gathers the image pixels whose colour falls into histogram bins marked with a given label, and
 * summarises them as a ClusterSummary of point lists, mean position and mean colour. The pixel
 * buffer is read as three bytes per pixel in blue, green, red order, with rows of exactly width
 * pixels, so a pixel sits at (y * width + x) * 3. Candidate pixels come either from a motion
 * object's coordinate arrays or from the points of an earlier summary, so one extraction can
 * narrow another. Two variants then reshape the mean colour in HSV space, and the last methods
 * render or write histogram contents.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

public static class MotionClusterAnalyzer
{
	/// <summary>
	/// Walks the motion object's coordinates and keeps the pixels whose hue lies in a bin whose
	/// visited entry equals label. Kept pixels are stamped with maskValue, so a later call for
	/// another label passes over them when maskValue is non-zero. The mask therefore needs one byte
	/// per image pixel, width * height.
	/// </summary>
	public static unsafe ClusterSummary ExtractMotionCluster(HueHistogram histogram, byte label, int width, int height, byte* pixels, int objectIndex, Gardalor.Analysis.MotionMap motionMap, byte[] mask, byte maskValue)
	{
		Gardalor.Analysis.MotionObject motionObject = motionMap.motionObjects[objectIndex];
		int pixelCount = motionObject.ObjectPixelsCount;
		ClusterSummary summary = new ClusterSummary();
		summary.ObjectIndex = objectIndex;
		summary.IsValid = true;
		summary.PixelCount = 0;
		summary.CenterX = 0.0;
		summary.CenterY = 0.0;
		summary.Red = 0.0;
		summary.Green = 0.0;
		summary.Blue = 0.0;
		summary.ExtentX = 0;
		summary.ExtentY = 0;
		List<int> xs = new List<int>();
		List<int> ys = new List<int>();
		// Pinning through element zero requires both coordinate arrays to be non-empty; an empty
		// array throws IndexOutOfRangeException even when pixelCount is zero.
		fixed (short* motionX = &motionObject.motionX[0])
		{
			fixed (short* motionY = &motionObject.motionY[0])
			{
				fixed (byte* visitedPtr = histogram.visited)
				{
					fixed (byte* maskPtr = mask)
					{
						for (int j = 0; j < pixelCount; j++)
						{
							int x = (int)motionX[j];
							int y = (int)motionY[j];
							int pixelIndex = y * width + x;
							int offset = pixelIndex * 3;
							byte blue;
							byte green;
							byte red;
							Color color;
							// A non-zero mask byte means an earlier call already claimed this
							// pixel.
							if (maskPtr[pixelIndex] == 0)
							{
								blue = pixels[offset];
								green = pixels[offset + 1];
								red = pixels[offset + 2];
								color = Color.FromArgb(255, (int)red, (int)green, (int)blue);
								// GetHue gives degrees in [0, 360), and grey pixels give 0, so
								// they fall into the first bin.
								double hue = color.GetHue();
								int binIndex = 0;
								for (int k = 0; k < histogram.BinCount; k++)
								{
									// Bin k covers the half-open hue range [k * BinWidth, (k + 1)
									// * BinWidth). With BinWidth 10, a hue of 35 lands only in bin
									// 3, because the ranges do not overlap. The pixel is kept only
									// if visited[3] equals label.
									if (visitedPtr[binIndex] == label && hue >= (double)k * histogram.BinWidth && hue < (double)(k + 1) * histogram.BinWidth)
									{
										xs.Add(x);
										ys.Add(y);
										summary.CenterX += (double)x;
										summary.CenterY += (double)y;
										summary.Red += (double)red;
										summary.Green += (double)green;
										summary.Blue += (double)blue;
										summary.PixelCount++;
										maskPtr[pixelIndex] = maskValue;
									}
									binIndex++;
								}
							}
						}
					}
				}
			}
		}
		summary.SetPoints(xs, ys, xs.Count);
		// Sums become means only when something was kept; an empty cluster is returned still
		// marked valid, with centre and colour at zero.
		if (summary.PixelCount > 0)
		{
			summary.Red /= (double)summary.PixelCount;
			summary.Green /= (double)summary.PixelCount;
			summary.Blue /= (double)summary.PixelCount;
			summary.CenterX /= (double)summary.PixelCount;
			summary.CenterY /= (double)summary.PixelCount;
		}
		return summary;
	}

	/// <summary>
	/// Refines an existing summary: it re-reads the colour of each of its points and keeps those
	/// whose hue lies in a bin labelled label. No mask is consulted and no bounds check is made, so
	/// every source point must lie within width by height.
	/// </summary>
	public static unsafe ClusterSummary ExtractPixelCluster(HueHistogram histogram, byte label, int width, int height, byte* pixels, ClusterSummary source, byte maskValue)
	{
		ClusterSummary summary = new ClusterSummary
		{
			IsValid = true,
			PixelCount = 0,
			CenterX = 0.0,
			CenterY = 0.0,
			Red = 0.0,
			Green = 0.0,
			Blue = 0.0,
			ExtentX = 0,
			ExtentY = 0
		};
		List<int> xs = new List<int>();
		List<int> ys = new List<int>();
		fixed (byte* visitedPtr = histogram.visited)
		{
			for (int j = 0; j < source.PixelCount; j++)
			{
				int offset = (source.PointsY[j] * width + source.PointsX[j]) * 3;
				byte blue = pixels[offset];
				byte green = pixels[offset + 1];
				byte red = pixels[offset + 2];
				double hue;
				// Hue here comes from ColorConverter.RgbToHsv rather than Color.GetHue, so
				// BinWidth must be expressed in this converter's hue units.
				ColorConverter.RgbToHsv(red, green, blue, out hue, out double _, out double _);
				int binIndex = 0;
				for (int k = 0; k < histogram.BinCount; k++)
				{
					if (visitedPtr[binIndex] == label && hue >= (double)k * histogram.BinWidth && hue < (double)(k + 1) * histogram.BinWidth)
					{
						xs.Add(source.PointsX[j]);
						ys.Add(source.PointsY[j]);
						summary.CenterX += (double)source.PointsX[j];
						summary.CenterY += (double)source.PointsY[j];
						summary.Red += (double)red;
						summary.Green += (double)green;
						summary.Blue += (double)blue;
						summary.PixelCount++;
					}
					binIndex++;
				}
			}
		}
		summary.SetPoints(xs, ys, xs.Count);
		if (summary.PixelCount > 0)
		{
			summary.Red /= (double)summary.PixelCount;
			summary.Green /= (double)summary.PixelCount;
			summary.Blue /= (double)summary.PixelCount;
			summary.CenterX /= (double)summary.PixelCount;
			summary.CenterY /= (double)summary.PixelCount;
		}
		return summary;
	}

	/// <summary>
	/// Same refinement over a polar histogram whose bins pair a hue sector with a lightness ring.
	/// Source points with x or y at or beyond the image size are skipped.
	/// </summary>
	public static unsafe ClusterSummary ExtractGridCluster(PolarColorHistogram histogram, byte label, int width, int height, byte* pixels, ClusterSummary source, byte maskValue)
	{
		ClusterSummary summary = new ClusterSummary();
		summary.IsValid = true;
		summary.PixelCount = 0;
		summary.CenterX = 0.0;
		summary.CenterY = 0.0;
		summary.Red = 0.0;
		summary.Green = 0.0;
		summary.Blue = 0.0;
		summary.ExtentX = 0;
		summary.ExtentY = 0;
		List<int> xs = new List<int>();
		List<int> ys = new List<int>();
		fixed (byte* visitedPtr = histogram.visited)
		{
			for (int j = 0; j < source.PixelCount; j++)
			{
				if (source.PointsY[j] >= height || source.PointsX[j] >= width)
				{
					continue;
				}
				int offset = (source.PointsY[j] * width + source.PointsX[j]) * 3;
				byte blue = pixels[offset];
				byte green = pixels[offset + 1];
				byte red = pixels[offset + 2];
				Color color = Color.FromArgb(255, (int)red, (int)green, (int)blue);
				double hue = color.GetHue();
				// GetBrightness is the HSL lightness in [0, 1], so RadialScale is the width of
				// each ring on that scale.
				double brightness = color.GetBrightness();
				int binIndex = 0;
				for (int k = 0; k < histogram.BinCount; k++)
				{
					if (visitedPtr[binIndex] == label)
					{
						// Bins are stored ring by ring. With AngleBinCount 12, bin 27 is ring 2,
						// sector 3, covering hue [3 * AngleStep, 4 * AngleStep) and lightness [2 *
						// RadialScale, 3 * RadialScale).
						int radialBin = k / histogram.AngleBinCount;
						int angleBin = k % histogram.AngleBinCount;
						if (hue >= (double)angleBin * histogram.AngleStep && hue < (double)(angleBin + 1) * histogram.AngleStep && brightness >= (double)radialBin * histogram.RadialScale && brightness < (double)(radialBin + 1) * histogram.RadialScale)
						{
							xs.Add(source.PointsX[j]);
							ys.Add(source.PointsY[j]);
							summary.CenterX += (double)source.PointsX[j];
							summary.CenterY += (double)source.PointsY[j];
							summary.Red += (double)red;
							summary.Green += (double)green;
							summary.Blue += (double)blue;
						}
					}
					binIndex++;
				}
			}
		}
		summary.SetPoints(xs, ys, xs.Count);
		if (summary.PixelCount > 0)
		{
			summary.Red /= (double)summary.PixelCount;
			summary.Green /= (double)summary.PixelCount;
			summary.Blue /= (double)summary.PixelCount;
			summary.CenterX /= (double)summary.PixelCount;
			summary.CenterY /= (double)summary.PixelCount;
		}
		return summary;
	}

	/// <summary>
	/// Polar refinement in which ring edges come from brightnessBounds instead of a uniform scale.
	/// Ring r spans [brightnessBounds[r], brightnessBounds[r + 1]), so the array needs one more
	/// entry than the highest ring used. Bins form the outer loop, so collected points are grouped
	/// by bin, and each point's colour is converted again for every labelled bin.
	/// </summary>
	public static unsafe ClusterSummary ExtractHueBinCluster(PolarColorHistogram histogram, int[] brightnessBounds, byte label, int width, int height, byte* pixels, ClusterSummary source, byte maskValue)
	{
		ClusterSummary summary = new ClusterSummary
		{
			Red = 0.0,
			Green = 0.0,
			Blue = 0.0,
			IsValid = true,
			PixelCount = 0,
			CenterX = 0.0,
			CenterY = 0.0,
			ExtentX = 0,
			ExtentY = 0
		};
		List<int> xs = new List<int>();
		List<int> ys = new List<int>();
		fixed (byte* visitedPtr = histogram.visited)
		{
			int binIndex = 0;
			for (int j = 0; j < histogram.BinCount; j++, binIndex++)
			{
				if (visitedPtr[binIndex] != label)
				{
					continue;
				}
				int radialBin = j / histogram.AngleBinCount;
				int angleBin = j % histogram.AngleBinCount;
				for (int k = 0; k < source.PixelCount; k++)
				{
					if (source.PointsY[k] >= height || source.PointsX[k] >= width)
					{
						continue;
					}
					int offset = (source.PointsY[k] * width + source.PointsX[k]) * 3;
					byte blue = pixels[offset];
					byte green = pixels[offset + 1];
					byte red = pixels[offset + 2];
					ColorConverter.RgbToHsv(red, green, blue, out var hue, out var _, out var _);
					// Brightness is cut to a byte before comparison, so the bounds are compared on
					// that integer scale.
					byte brightness = (byte)ColorConverter.ComputeBrightness((double)red, (double)green, (double)blue, 2);
					if (hue >= (double)angleBin * histogram.AngleStep && hue < (double)(angleBin + 1) * histogram.AngleStep && brightness >= brightnessBounds[radialBin] && brightness < brightnessBounds[radialBin + 1])
					{
						xs.Add(source.PointsX[k]);
						ys.Add(source.PointsY[k]);
						summary.CenterX += (double)source.PointsX[k];
						summary.CenterY += (double)source.PointsY[k];
						summary.Red += (double)red;
						summary.Green += (double)green;
						summary.Blue += (double)blue;
					}
				}
			}
		}
		summary.SetPoints(xs, ys, xs.Count);
		if (summary.PixelCount > 0)
		{
			summary.Red /= (double)summary.PixelCount;
			summary.Green /= (double)summary.PixelCount;
			summary.Blue /= (double)summary.PixelCount;
			summary.CenterX /= (double)summary.PixelCount;
			summary.CenterY /= (double)summary.PixelCount;
		}
		return summary;
	}

	/// <summary>
	/// Runs ExtractHueBinCluster, then replaces only the mean colour with a restyled one; points
	/// and centre stay as extracted.
	/// </summary>
	public static unsafe ClusterSummary ExtractAdjustedCluster(PolarColorHistogram histogram, int[] brightnessBounds, byte label, int width, int height, byte* pixels, ClusterSummary source, byte maskValue)
	{
		ClusterSummary summary = ExtractHueBinCluster(histogram, brightnessBounds, label, width, height, pixels, source, maskValue);
		ColorConverter.RgbToHsv((float)summary.Red, (float)summary.Green, (float)summary.Blue, out var h2, out var s, out var v);
		// Saturation drops by 15 percent, and value passes through a shifted logistic curve. A v
		// of 0 stays 0, a v of 1 becomes about 1.5 * (0.924 - 0.5) ≈ 0.64, and a large v
		// approaches 0.75.
		s *= 0.85;
		v = 1.5 * (1.0 / (1.0 + Math.Exp(-2.5 * v)) - 0.5);
		if (v > 1.0)
		{
			v = 1.0;
		}
		ColorConversion.HsvToRgb(h2, s, v, out var r2, out var g2, out var b2);
		summary.Red = r2;
		summary.Green = g2;
		summary.Blue = b2;
		return summary;
	}

	/// <summary>
	/// Matches bins and points exactly as ExtractHueBinCluster does, but sums colour in
	/// single-precision locals. The summary's colour is set only after the HSV rework below, so an
	/// empty result keeps Red, Green and Blue at zero.
	/// </summary>
	public static unsafe ClusterSummary ExtractBrightnessCluster(PolarColorHistogram histogram, int[] brightnessBounds, byte label, int width, int height, byte* pixels, ClusterSummary source, byte maskValue)
	{
		ClusterSummary summary = new ClusterSummary
		{
			CenterX = 0.0,
			CenterY = 0.0,
			IsValid = true,
			PixelCount = 0,
			Red = 0.0,
			Green = 0.0,
			Blue = 0.0,
			ExtentX = 0,
			ExtentY = 0
		};
		List<int> xs = new List<int>();
		List<int> ys = new List<int>();
		float redSum = 0f;
		float greenSum = 0f;
		float blueSum = 0f;
		fixed (byte* visitedPtr = histogram.visited)
		{
			int binIndex = 0;
			for (int j = 0; j < histogram.BinCount; j++, binIndex++)
			{
				if (visitedPtr[binIndex] != label)
				{
					continue;
				}
				int radialBin = j / histogram.AngleBinCount;
				int angleBin = j % histogram.AngleBinCount;
				for (int k = 0; k < source.PixelCount; k++)
				{
					if (source.PointsY[k] >= height || source.PointsX[k] >= width)
					{
						continue;
					}
					int offset = (source.PointsY[k] * width + source.PointsX[k]) * 3;
					byte blue = pixels[offset];
					byte green = pixels[offset + 1];
					byte red = pixels[offset + 2];
					ColorConverter.RgbToHsv(red, green, blue, out var hue, out var _, out var _);
					byte brightness = (byte)ColorConverter.ComputeBrightness((double)red, (double)green, (double)blue, 2);
					if (hue >= (double)angleBin * histogram.AngleStep && hue < (double)(angleBin + 1) * histogram.AngleStep && brightness >= brightnessBounds[radialBin] && brightness < brightnessBounds[radialBin + 1])
					{
						xs.Add(source.PointsX[k]);
						ys.Add(source.PointsY[k]);
						summary.CenterX += (double)source.PointsX[k];
						summary.CenterY += (double)source.PointsY[k];
						redSum += (float)(int)red;
						greenSum += (float)(int)green;
						blueSum += (float)(int)blue;
					}
				}
			}
		}
		summary.SetPoints(xs, ys, xs.Count);
		if (summary.PixelCount > 0)
		{
			redSum /= (float)summary.PixelCount;
			greenSum /= (float)summary.PixelCount;
			blueSum /= (float)summary.PixelCount;
			ColorConverter.RgbToHsv(redSum, greenSum, blueSum, out var h2, out var h3, out var h4);
			// Compares mean green with mean red. If green is more than 10 below red, saturation is
			// squared and value square-rooted; if more than 10 above, only value is rooted; within
			// 10, the colour stays. For example, red 120 and green 100 give -20, so saturation 0.5
			// becomes 0.25 and value 0.49 becomes 0.7.
			double greenExcess = greenSum - redSum;
			if (greenExcess < -10.0)
			{
				h3 *= h3;
				h4 = Math.Sqrt(h4);
			}
			else if (greenExcess > 10.0)
			{
				h4 = Math.Sqrt(h4);
			}
			ColorConversion.HsvToRgb(h2, h3, h4, out var r2, out var g2, out var b2);
			summary.Red = r2;
			summary.Green = g2;
			summary.Blue = b2;
			summary.CenterX /= (double)summary.PixelCount;
			summary.CenterY /= (double)summary.PixelCount;
		}
		return summary;
	}

	/// <summary>
	/// Draws the polar histogram as a grey grid, one cellSize square per bin, with sectors across
	/// and rings down, scaled so the largest bin is white. With a maximum of 400, a bin of 100 gets
	/// level (int)(100 * 0.6375) = 63, and an all-zero histogram draws black. Bins must not be
	/// negative, since Color.FromArgb rejects levels outside 0 to 255. The caller owns the returned
	/// bitmap.
	/// </summary>
	public static Bitmap RenderHeatmap(PolarColorHistogram histogram, int cellSize)
	{
		Bitmap bitmap = new Bitmap(histogram.AngleBinCount * cellSize, histogram.RadialBinCount * cellSize);
		Graphics graphics = Graphics.FromImage(bitmap);
		double maxValue = 0.0;
		for (int i = 0; i < histogram.BinCount; i++)
		{
			if (histogram.Bins[i] > maxValue)
			{
				maxValue = histogram.Bins[i];
			}
		}
		double scale = maxValue > 0.0 ? 255.0 / maxValue : 0.0;
		for (int j = 0; j < histogram.RadialBinCount; j++)
		{
			for (int i = 0; i < histogram.AngleBinCount; i++)
			{
				int level = (int)(histogram.Bins[j * histogram.AngleBinCount + i] * scale);
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(255, level, level, level)))
				{
					graphics.FillRectangle(brush, i * cellSize, j * cellSize, cellSize, cellSize);
				}
			}
		}
		graphics.Dispose();
		return bitmap;
	}

	/// <summary>
	/// Writes one line per ring, giving each sector's value rounded to a whole number followed by a
	/// tab, so every line ends in a tab. FileMode.Create replaces any existing file.
	/// </summary>
	public static void SaveGridToFile(PolarColorHistogram histogram, string path)
	{
		// The path is used exactly as given.
		StreamWriter next = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
		for (int i = 0; i < histogram.RadialBinCount; i++)
		{
			string text = "";
			for (int j = 0; j < histogram.AngleBinCount; j++)
			{
				text = text + histogram.Bins[i * histogram.AngleBinCount + j].ToString("0") + "\t";
			}
			next.WriteLine(text);
		}
		next.Close();
	}

	/// <summary>
	/// Writes one line per hue bin: its visited label, a tab, then its value with two decimals in
	/// the current culture's format. An existing file is overwritten.
	/// </summary>
	public static void SaveLabelsToFile(HueHistogram histogram, string path)
	{
		StreamWriter next = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write));
		for (int i = 0; i < histogram.BinCount; i++)
		{
			next.WriteLine(histogram.visited[i] + "\t" + histogram.Bins[i].ToString("0.00"));
		}
		next.Close();
	}
}
