/*
 * Creates the next zone polygon: a numbered default name, plus either fixed default points or the
 * selected zone's points shifted by 0.04 per axis.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GUISDK;
using Localization;
using Strings = Localization.Strings;

internal class ZonePolygonFactory : IZonePolygonCreator
{
	private const double _ZONE_SHIFT_VALUE = 0.04;

	public ZonePolygon CreateZonePolygon(int zonesCount, ZonePolygon selectedZone)
	{
		string zonePolygonName = string.Format("{0} {1}", Strings.BrirarelSDK.ZoneDefaultName, zonesCount + 1);

		// Example: with zone (0.34,0.34)-(0.66,0.66) selected, the new zone is
		// (0.38,0.38)-(0.70,0.70); with no zones or no selection it gets the defaults.
		List<Point> zonePolygonCoords = zonesCount == 0 || selectedZone == null
			? GetDefaultZonePolygonCoordinates()
			: GetMovedZonePolygonCoordinates(selectedZone);

		return new ZonePolygon(zonePolygonName) { Points = zonePolygonCoords };
	}

	private List<Point> GetDefaultZonePolygonCoordinates()
	{
		var upperLeftZonePoint = new Point(0.34, 0.34);
		var bottomRightZonePoint = new Point(0.66, 0.66);
		return new List<Point>
		{
			upperLeftZonePoint,
			bottomRightZonePoint,
		};
	}

	private List<Point> GetMovedZonePolygonCoordinates(ZonePolygon selectedZone)
	{
		// Each axis is checked on its own: if any point's X plus 0.04 reaches 1, no X moves, while
		// Y may still shift.
		bool canShiftHoritontalCoords = selectedZone.Points.All(point => point.X + _ZONE_SHIFT_VALUE < 1);
		bool canShiftVerticalCoords = selectedZone.Points.All(point => point.Y + _ZONE_SHIFT_VALUE < 1);

		var shiftedZonePoints = new List<Point>();
		foreach (Point point in selectedZone.Points)
		{
			double x = canShiftHoritontalCoords ? point.X + _ZONE_SHIFT_VALUE : point.X;
			double y = canShiftVerticalCoords ? point.Y + _ZONE_SHIFT_VALUE : point.Y;
			var newPoint = new Point(x, y);
			shiftedZonePoints.Add(newPoint);
		}

		return shiftedZonePoints;
	}
}
