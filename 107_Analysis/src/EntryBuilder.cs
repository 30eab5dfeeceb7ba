/*
 * Scans a packed image of 3 bytes per pixel and, for each pixel, finds how far a square window
 * centred on it can grow before the window's mean colour drifts from the pixel's own colour. Such
 * pixels come back as samples sorted largest window first. Summed-area tables per channel give
 * each window mean in constant time. The two comparers order samples by FirstValue, then
 * SecondValue, then ThirdValue, in opposite directions.
 */
using System;
using System.Collections.Generic;

public static class EntryBuilder
{
    /// <summary>
    /// Larger values come first. BuildEntries sorts with it, so the largest radius leads, with ties
    /// broken by larger x and then larger y.
    /// </summary>
    public static int CompareDescending(ColorSample a, ColorSample b)
    {
        if (a.FirstValue > b.FirstValue)
        {
            return -1;
        }
        if (a.FirstValue < b.FirstValue)
        {
            return 1;
        }
        if (a.SecondValue > b.SecondValue)
        {
            return -1;
        }
        if (a.SecondValue < b.SecondValue)
        {
            return 1;
        }
        if (a.ThirdValue > b.ThirdValue)
        {
            return -1;
        }
        if (a.ThirdValue < b.ThirdValue)
        {
            return 1;
        }

        return 0;
    }

    public static int CompareAscending(ColorSample a, ColorSample b)
    {
        if (a.FirstValue < b.FirstValue)
        {
            return -1;
        }
        if (a.FirstValue > b.FirstValue)
        {
            return 1;
        }
        if (a.SecondValue < b.SecondValue)
        {
            return -1;
        }
        if (a.SecondValue > b.SecondValue)
        {
            return 1;
        }
        if (a.ThirdValue < b.ThirdValue)
        {
            return -1;
        }
        if (a.ThirdValue > b.ThirdValue)
        {
            return 1;
        }

        return 0;
    }

	/// <summary>
	/// a holds 3 bytes per pixel with a row stride of c bytes, so pixel (x, y) starts at c*y + 3*x.
	/// a must hold at least c*(height-1)+3*width bytes, and width and height must be at least 1.
	/// </summary>
	public static List<ColorSample> BuildEntries(byte[] a, int width, int height, int c)
	{
		var result = new List<ColorSample>();

		// integral[x,y] is the channel's sum over every pixel whose coordinates are both at or
		// below (x,y).
		double[,] integralR = new double[width, height];
		double[,] integralG = new double[width, height];
		double[,] integralB = new double[width, height];
		integralR[0, 0] = a[0];
		integralG[0, 0] = a[1];
		integralB[0, 0] = a[2];

		// The first row needs no stride because y is 0.
		for (int x = 1; x < width; ++x)
		{
			integralR[x, 0] = integralR[x - 1, 0] + a[x * 3 + 0];
			integralG[x, 0] = integralG[x - 1, 0] + a[x * 3 + 1];
			integralB[x, 0] = integralB[x - 1, 0] + a[x * 3 + 2];
		}

		for (int y = 1; y < height; ++y)
		{
			integralR[0, y] = integralR[0, y - 1] + a[c * y + 0];
			integralG[0, y] = integralG[0, y - 1] + a[c * y + 1];
			integralB[0, y] = integralB[0, y - 1] + a[c * y + 2];
		}

		for (int x = 1; x < width; ++x)
		{
			for (int y = 1; y < height; ++y)
			{
				integralR[x, y] = integralR[x, y - 1] + integralR[x - 1, y] - integralR[x - 1, y - 1] + a[c * y + 3 * x + 0];
				integralG[x, y] = integralG[x, y - 1] + integralG[x - 1, y] - integralG[x - 1, y - 1] + a[c * y + 3 * x + 1];
				integralB[x, y] = integralB[x, y - 1] + integralB[x - 1, y] - integralB[x - 1, y - 1] + a[c * y + 3 * x + 2];
			}
		}

		// The largest radius whose full window fits; for example, width 7 and height 5 give min(3,
		// 2) = 2.
		int MaxMotionSize = Math.Min((width - 1) / 2, (height - 1) / 2);
		double[][,] motionMeanR = new double[MaxMotionSize + 1][,];
		double[][,] motionMeanG = new double[MaxMotionSize + 1][,];
		double[][,] motionMeanB = new double[MaxMotionSize + 1][,];
		// Layer 0 holds the raw pixel values, used both as the reference colour and as the
		// radius-0 mean.
		motionMeanR[0] = new double[width, height];
		motionMeanG[0] = new double[width, height];
		motionMeanB[0] = new double[width, height];

		for (int i = 0; i < width; i ++)
		{
			for (int j = 0; j < height; j++)
			{
				motionMeanR[0][i, j] = a[c * j + 3 * i + 0];
				motionMeanG[0][i, j] = a[c * j + 3 * i + 1];
				motionMeanB[0][i, j] = a[c * j + 3 * i + 2];
			}
		}

		for (int motionSize = 1; motionSize <= MaxMotionSize; motionSize++)
		{
			motionMeanR[motionSize] = new double[width, height];
			motionMeanG[motionSize] = new double[width, height];
			motionMeanB[motionSize] = new double[width, height];

			// x and y start at motionSize+1 because the box sum reads index motionSize+1 below
			// them; cells outside this range stay 0. For motionSize 1 the window is 3×3, and the
			// sum is divided by 3 twice, that is, by 9.
			for (int x = motionSize + 1; x < width - motionSize; ++x)
			{
				for (int y = motionSize + 1; y < height - motionSize; ++y)
				{
					motionMeanR[motionSize][x, y] = (integralR[x + motionSize, y + motionSize] - integralR[x - motionSize - 1, y + motionSize] - integralR[x + motionSize, y - motionSize - 1] + integralR[x - motionSize - 1, y - motionSize - 1]) / (2 * motionSize + 1)/ (2 * motionSize + 1);
					motionMeanG[motionSize][x, y] = (integralG[x + motionSize, y + motionSize] - integralG[x - motionSize - 1, y + motionSize] - integralG[x + motionSize, y - motionSize - 1] + integralG[x - motionSize - 1, y - motionSize - 1]) / (2 * motionSize + 1) / (2 * motionSize + 1);
					motionMeanB[motionSize][x, y] = (integralB[x + motionSize, y + motionSize] - integralB[x - motionSize - 1, y + motionSize] - integralB[x + motionSize, y - motionSize - 1] + integralB[x - motionSize - 1, y - motionSize - 1]) / (2 * motionSize + 1) / (2 * motionSize + 1);
				}
			}
		}

		for (int x = 0; x < width; ++x)
		{
			for (int y = 0; y < height; ++y)
			{
				for (int motionSize = 1; motionSize <= MaxMotionSize; motionSize++)
				{
					// Casting to byte truncates the mean.
					byte r0 = (byte)motionMeanR[motionSize][x, y];
					byte g0 = (byte)motionMeanG[motionSize][x, y];
					byte b0 = (byte)motionMeanB[motionSize][x, y];

					byte r1 = (byte)motionMeanR[0][x, y];
					byte g1 = (byte)motionMeanG[0][x, y];
					byte b1 = (byte)motionMeanB[0][x, y];


					double distance = ClusterMath.WeightedColorDistance(r0, g0, b0, r1, g1, b1);
					// At the first radius whose mean differs by more than 20, the sample records
					// the previous radius and that radius's mean colour. Byte 0 of each triple
					// goes to Blue and byte 2 to Red.
					if (distance > 20)
					{
						ColorSample value = new ColorSample();
						value.Blue = (byte)motionMeanR[motionSize - 1][x, y];
						value.Green = (byte)motionMeanG[motionSize - 1][x, y];
						value.Red = (byte)motionMeanB[motionSize - 1][x, y];
						value.SecondValue = x;
						value.ThirdValue = y;
						value.FirstValue = motionSize - 1;
						// A stop at radius 1 would record radius 0 and is dropped. The break
						// happens either way, so larger radii are never checked for that pixel.
						if (0 < motionSize - 1)
						{
							result.Add(value);
						}
						break;
					}
				}
			}
		}

		result.Sort(CompareDescending);

		return result;
	}

}
