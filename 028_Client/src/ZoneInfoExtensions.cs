/*
 * Compares two zones field by field (Id, Name, polygon points, RelRect, CurrentFullness, IsFull)
 * and returns false at the first difference.
 */
using System.Linq;
using ShelfFullness.Common;

internal static class ZoneInfoExtensions
{
	public static bool IsSameZone(
		this ZoneInfo zone,
		ZoneInfo other
	) {
		if (zone.Id != other.Id)
			return false;
		if (!string.Equals(zone.Name, other.Name))
			return false;
		// The points must match in count and order, so the same polygon with a different starting
		// vertex counts as a different zone.
		if (!zone.PolygonPoints.SequenceEqual(other.PolygonPoints))
			return false;
		if (zone.RelRect != other.RelRect)
			return false;
		if (zone.CurrentFullness != other.CurrentFullness)
			return false;
		if (zone.IsFull != other.IsFull)
			return false;
		return true;
	}
}
