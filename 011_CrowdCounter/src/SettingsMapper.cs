/*
 * Converts a ZoneSnapshot into a new CrowdCounterSettings. It copies two totals, every zone as a
 * detection area in snapshot order, a human rectangle and six perspective values, each field for
 * field.
 */
using System.Windows;
using Gardalor.Analysis;
using CrowdCounter;
using CrowdCounter.Common;

internal static class SettingsMapper
{
    public static CrowdCounterSettings BuildSettings(ZoneSnapshot snapshot)
    {
        CrowdCounterSettings settings = new CrowdCounterSettings();
        settings.CntMaxTotal = snapshot.Width;
        settings.CntMedTotal = snapshot.Height;
        // Clearing first leaves exactly the snapshot's zones, duplicates included, even if the new
        // object starts with entries.
        settings.DetectionAreas.Clear();
        foreach (ZoneRecord zone in snapshot.Zones)
        {
            settings.DetectionAreas.Add(BuildZone(zone));
        }
        settings.HumanRect = ToRect(snapshot.Offsets);
        settings.PerspectiveSettings = BuildPerspective(snapshot.Geometry);
        return settings;
    }

    /// <summary>
    /// Copies six values one to one in the pairing written here, for example geometry.Opacity into
    /// H2. A member added to either type must be paired here too.
    /// </summary>
    private static PerspectiveSettings BuildPerspective(ZoneGeometry geometry)
    {
        PerspectiveSettings perspective = new PerspectiveSettings();
        perspective.H1 = geometry.Width;
        perspective.H2 = geometry.Opacity;
        perspective.X1 = geometry.OffsetX;
        perspective.X2 = geometry.Height;
        perspective.Y1 = geometry.OffsetY;
        perspective.Y2 = geometry.Angle;
        return perspective;
    }

    private static DetectZoneDef BuildZone(ZoneRecord zone)
    {
        DetectZoneDef def = new DetectZoneDef();
        def.CntMax = zone.CntMax;
        def.CntMed = zone.CntMed;
        def.Name = zone.Name;
        def.Zone = ToRect(zone.Bounds);
        return def;
    }

    /// <summary>
    /// Rect(Point, Point) takes the smaller coordinate on each axis as the start, so swapped
    /// corners still give a positive size.
    /// </summary>
    private static Rect ToRect(FloatQuad quad)
    {
        // Rect is built from the two corners, so quad 10, 20, 50, 80 becomes a rect spanning 10 to
        // 50 across and 20 to 80 down.
        return new Rect(new Point(quad.MinX, quad.MinY), new Point(quad.MaxX, quad.MaxY));
    }
}
