using System.Collections.Generic;
using System.Linq;
using System.Windows;

public static partial class GeometryHelpers
{
	public static int SegmentOrientation(Point orig1, Point dest1, Point orig2, Point dest2)
	{
		// fast check: bounding rectangles of the segments must intersect
		if (ObjectsDontIntersect(orig1, dest1, orig2, dest2))
		{
			return 0;
		}

		// segments intersect iff the ends of each one lie on different sides of the other one's line
		if (Intersect(orig1, dest1, orig2, dest2) && Intersect(orig2, dest2, orig1, dest1))
		{
			var myVector = dest1 - orig1;
			var clientVector = dest2 - orig2;

			// 1 or -1 gives the turn direction from the first segment to the second. A cross
			// product of 0 (collinear overlap) gives 1.
			return Vector.CrossProduct(myVector, clientVector) >= 0 ? 1 : -1;
		}

		return 0;
	}

	public static bool IsPointInPolygon(Point point, IReadOnlyList<Point> polypoints)
	{
		bool inside = false;
		int i = 0;
		// j starts at the last vertex, so the edge closing the polygon from last to first is
		// tested too.
		int j = polypoints.Count - 1;
		while (i < polypoints.Count)
		{
			bool aCondition_1 = (polypoints[i].Y > point.Y) != (polypoints[j].Y > point.Y);
			// For a horizontal edge this divides by zero. The result is then not used, because
			// aCondition_1 is false for that edge.
			double curpolyX = (polypoints[j].X - polypoints[i].X) * (point.Y - polypoints[i].Y) / (polypoints[j].Y - polypoints[i].Y) + polypoints[i].X;
			bool aCondition_2 = point.X < curpolyX;
			// Ray casting: every edge crossed by a ray running to the right flips the state. An
			// odd number of crossings means the point is inside.
			if (aCondition_1 && aCondition_2)
			{
				inside = !inside;
			}
			j = i++;
		}
		return inside;
	}

	/// <summary>
	/// Parameter names differ from the caller's. The first two points form one segment's box and
	/// the last two the other's.
	/// </summary>
	static bool ObjectsDontIntersect(Point orig1, Point orig2, Point dest1, Point dest2)
	{
		var lineRect1 = new System.Windows.Rect(orig1, orig2);
		var lineRect2 = new System.Windows.Rect(dest1, dest2);

		return !lineRect1.IntersectsWith(lineRect2);
	}

	/// <summary>
	/// Checks whether orig2 and dest2 lie on different sides of the line through orig1 and dest1 (or on it).
	/// </summary>
	static bool Intersect(Point orig1, Point dest1, Point orig2, Point dest2)
	{
		Vector vectPQ1 = orig2 - orig1;
		Vector vectPQ2 = dest2 - orig1;
		Vector vectCurrent = dest1 - orig1;

		double crossProduct1 = Vector.CrossProduct(vectPQ1, vectCurrent);
		double crossProduct2 = Vector.CrossProduct(vectPQ2, vectCurrent);

		// A value of 0 means an end touches the line, and this counts as intersecting.
		return (crossProduct1 * crossProduct2 <= 0);
	}
}
