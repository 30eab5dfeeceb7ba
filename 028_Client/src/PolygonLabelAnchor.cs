/*
 * Computes where to anchor a zone's label. It takes the polygon's area centroid and pushes it
 * right by a tenth of the polygon's X extent. It then pulls that point most of the way toward the
 * vertex nearest the bounding box's upper-right corner. The visualiser passes zone points that it
 * later scales by the panel size, so the input and the result share one coordinate space.
 */
using System.Collections.Generic;
using System.Windows;

internal static class PolygonLabelAnchor
{
	private const double Coefficient = 0.2;
	private const double CornerWeight = 0.1;

	public static Point GetBaricenter(IReadOnlyList<Point> points)
	{
		/// seek the one with greater X and lower Y (upper right)
		var boundingBox = PolygonBoundsHelper.GetBoundingBox(points);
		var upperRightBoundPoint = new Point(boundingBox.X + boundingBox.Width, boundingBox.Y);
		int index = IndexOfClosestPoint(points, upperRightBoundPoint);
		var bestCornerPoint = points[index];

		var centroid = PolygonCentroid(points);

		var shifted = ShiftRight(points, centroid, Coefficient);
		var final = PonderatePoints(shifted, bestCornerPoint, CornerWeight);

		return final;
	}

	private static Point PonderatePoints(Point origin, Point other, double weight)
	{
		// Inverting the weight makes other count that many times as much as origin. With 0.1 the
		// corner gets 10 parts to the origin's 1, so shifted (0.5, 0.5) and corner (1, 0) give
		// (10.5/11, 0.5/11), about (0.955, 0.045). The weight must be nonzero.
		weight = 1.0 / weight;
		var x = (origin.X + weight * other.X) / (1 + weight);
		var y = (origin.Y + weight * other.Y) / (1 + weight);
		var point = new Point(x, y);
		return point;
	}

	private static int IndexOfClosestPoint(IReadOnlyList<Point> points, Point point)
	{
		int bestCornerPointIndex = 0;
		double bestCornerPointDistance = double.MaxValue;
		for (int i = 0; i < points.Count; i++)
		{
			var anotherPoint = points[i];
			// Squared distance is enough for comparing. The strict less-than keeps the earliest
			// vertex on ties, and an empty list leaves index 0.
			double dist = (point.X - anotherPoint.X) * (point.X - anotherPoint.X) + (point.Y - anotherPoint.Y) * (point.Y - anotherPoint.Y);
			if (dist < bestCornerPointDistance)
			{
				bestCornerPointIndex = i;
				bestCornerPointDistance = dist;
			}
		}

		return bestCornerPointIndex;
	}

	private static Point ShiftRight(IReadOnlyList<Point> points, Point origin, double weight)
	{
		var minX = double.MaxValue;
		var maxX = double.MinValue;

		for (int i = 0; i < points.Count; i++)
		{
			var point = points[i];
			if (point.X < minX)
			{
				minX = point.X;
			}
			if (point.X > maxX)
			{
				maxX = point.X;
			}
		}

		var width = maxX - minX;

		// The point moves right by half the width times weight, so a weight of 0.2 shifts it by
		// 10% of the X extent.
		return new Point(origin.X + width / 2 * weight, origin.Y);
	}

	private static Point PolygonCentroid(IReadOnlyList<Point> points)
	{
		double areaPoly = 0;
		double x = 0;
		double y = 0;
		// Shoelace sums run over each edge, wrapping the last vertex back to the first. The signed
		// area cancels in the final division, so either winding order gives the same point, but a
		// zero-area polygon divides by zero. For the unit square the area is 1 and both sums are
		// 3, giving (0.5, 0.5).
		for (int i = 0; i < points.Count; i++)
		{
			var currentPoint = points[i];
			var nextPoint = i == points.Count - 1 ? points[0] : points[i + 1];

			var aa = currentPoint.X * nextPoint.Y;
			var bb = nextPoint.X * currentPoint.Y;
			var product = aa - bb;
			areaPoly += product;
			x += (currentPoint.X + nextPoint.X) * product;
			y += (currentPoint.Y + nextPoint.Y) * product;
		}

		areaPoly /= 2.0;
		x /= 6.0 * areaPoly;
		y /= 6.0 * areaPoly;

		return new Point(x, y);
	}
}
