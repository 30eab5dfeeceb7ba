/*
 * Plain 2D helpers for blob geometry: a segment-crossing test against a line, a point-in-rectangle
 * test, vector direction in degrees, the smaller gap between two directions, and a cross-product
 * side test.
 */
using System;
using System.Drawing;
using Gardalor.Analysis.TrackerNS;

public abstract class GeometryUtils
{
	private const double HalfTurnDegrees = 180.0;
	private const double RadiansToDegrees = 180.0 / Math.PI;
	private const double NoAngle = -1000.0;
	private const double MaxAngleDifference = 180.0;
	private const double FullTurnDegrees = 360.0;

	/// <summary>
	/// The segment from b1 to b2 is first checked against four values of rq as a bounding box and
	/// rejected when the boxes don't overlap. The standard parametric test then runs, and if both
	/// parameters fall within 0..1 the segments meet. Parallel segments count as crossing only when
	/// they are collinear.
	/// </summary>
	public static bool IsLinesCross(ref Blob b1, ref Blob b2, CrossingLine rq)
	{
		ushort num = Math.Min(b1.x, b2.x);
		ushort num2 = Math.Max(b1.x, b2.x);
		ushort num3 = Math.Min(b1.y, b2.y);
		ushort num4 = Math.Max(b1.y, b2.y);
		if (num >= rq._z1Skzk9Vvf3QPtYoxHtURePYNvf || num2 <= rq._g8JoePOjXxwYS09yJM0Hp4ap7RC || num3 >= rq._iqWhWG5LZXEUDmINIUwrY20GYbc || num4 <= rq._A3AYEq1oaUMqk3gS0adbEdUqFsV)
		{
			return false;
		}
		ushort num5 = b1.x;
		ushort num6 = b2.x;
		ushort num7;
		ushort num8;
		ushort num9 = b1.y;
		ushort num10 = b2.y;
		num7 = (ushort)rq._ru1auHNwa4oMF2a3uRybwFMTzEk;
		num8 = (ushort)rq._AW0D5BPXcqK2ZHCbsTZBaBErW2V;
		ushort num11 = (ushort)rq._VugbWEXj7OsbptbS0vXJRH9Mbkc;
		ushort num12 = (ushort)rq._GtAzswMIkjHMiJNcK6gUrtMCc1w;
		double num13 = (num12 - num11) * (num6 - num5) - (num8 - num7) * (num10 - num9);
		double num14 = (num8 - num7) * (num9 - num11) - (num12 - num11) * (num5 - num7);
		double num15 = (num6 - num5) * (num9 - num11) - (num10 - num9) * (num5 - num7);
		if (num13 == 0.0)
		{
			if (num14 == 0.0 && num15 == 0.0)
			{
				return true;
			}
			return false;
		}
		else
		{
			double num16 = num14 / num13;
			double num17 = num15 / num13;
			if (0.0 <= num16 && num16 <= 1.0 && 0.0 <= num17 && num17 <= 1.0)
			{
				return true;
			}
			return false;
		}
	}

	public static bool IsObjectInRect(ref Point p1, ref Point p2, ref Blob obj)
	{
		ushort num = (ushort)Math.Min(p1.X, p2.X);
		ushort num2 = (ushort)Math.Max(p1.X, p2.X);
		ushort num3 = (ushort)Math.Min(p1.Y, p2.Y);
		ushort num4 = (ushort)Math.Max(p1.Y, p2.Y);
		// The comparisons are strict, so a blob lying on an edge counts as outside.
		return num < obj.x && obj.x < num2 && num3 < obj.y && obj.y < num4;
	}

	/// <summary>
	/// Returns degrees in [0, 360), computed from the asin of y over the vector length, with the
	/// quadrant fixed by the signs. For example, (0,-1) gives 270, (-1,0) gives 180, and a zero
	/// vector gives -1000.
	/// </summary>
	public static double VectorAngle(long xn, long yn)
	{
		long num = xn * xn + yn * yn;
		if (num == 0L)
		{
			return NoAngle;
		}
		double d = Math.Sqrt((double)num);
		double num2 = (double)yn / d;
		double num3 = (double)xn;
		double num4 = Math.Asin(num2);
		if (num2 >= 0.0)
		{
			if (num3 >= 0.0)
			{
				return num4 * RadiansToDegrees;
			}
			return (3.141592653589793 - num4) * RadiansToDegrees;
		}
		else
		{
			if (num3 >= 0.0)
			{
				return (6.283185307179586 + num4) * RadiansToDegrees;
			}
			return (3.141592653589793 - num4) * RadiansToDegrees;
		}
	}
	
	/// <summary>
	/// When the raw gap exceeds 180, the angles wrap across 360, so 350 and 10 give 20.
	/// </summary>
	public static double AngleDifference(double angle1, double angle2)
	{
		double num = Math.Abs(angle1 - angle2);
		if (num > 180.0)
		{
			if (angle1 > 180.0)
			{
				angle1 -= FullTurnDegrees;
				num = angle2 - angle1;
			}
			else
			{
				angle2 -= FullTurnDegrees;
				num = angle1 - angle2;
			}
		}
		return num;
	}

	/// <summary>
	/// Returns true when the cross product is negative; the point (1,0) against (0,1) gives -1, so
	/// the result is true.
	/// </summary>
	public static bool IsClockwise(int px, int py, int x0, int y0)
	{
		double num = py * x0 - y0 * px;
		return num < 0.0;
	}

	protected GeometryUtils()
	{
	}
}
