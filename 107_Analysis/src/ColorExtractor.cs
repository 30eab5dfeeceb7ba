using System;
using System.Collections.Generic;

/// <summary>
/// Shape measures of a colour cluster's pixels.
/// </summary>
public static class ColorExtractor
{
	/// <summary>
	/// The spreads (standard deviations) of the points along their two principal axes, the larger
	/// first: equal for a round cluster, far apart for a long one.
	/// </summary>
	public static void ComputeAxes(List<int> xs, List<int> ys, out double axis1, out double axis2)
	{
		int count = xs.Count;
		double meanX = 0, meanY = 0;
		for (int i = 0; i < count; i++)
		{
			meanX += xs[i];
			meanY += ys[i];
		}
		meanX /= count;
		meanY /= count;
		double xx = 0, yy = 0, xy = 0;
		for (int i = 0; i < count; i++)
		{
			double dx = xs[i] - meanX;
			double dy = ys[i] - meanY;
			xx += dx * dx;
			yy += dy * dy;
			xy += dx * dy;
		}
		xx /= count;
		yy /= count;
		xy /= count;
		// Eigenvalues of the 2x2 covariance matrix.
		double half = (xx + yy) / 2;
		double root = Math.Sqrt((xx - yy) * (xx - yy) / 4 + xy * xy);
		axis1 = Math.Sqrt(half + root);
		axis2 = Math.Sqrt(Math.Max(0, half - root));
	}
}
