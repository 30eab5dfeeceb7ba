/*
 * Plain data holders for a zone snapshot: frame width and height, a geometry with offsets, size,
 * angle and opacity, a list of named zones with float bounds and CntMed and CntMax counts, a mode
 * name and float offsets.
 */
using System.Collections.Generic;

internal class ZoneSnapshot
{

    public int Width;
    public int Height;

    public ZoneGeometry Geometry = new ZoneGeometry();
    public List<ZoneRecord> Zones = new List<ZoneRecord>();
    /// <summary>
    /// Starts in the "Nothing" mode; ModeNames defines three mode strings.
    /// </summary>
    public string Name = ModeNames.ModeNothing;

    public FloatQuad Offsets = new FloatQuad();

    public ZoneSnapshot()
    {
    }
}

internal class ZoneGeometry : ZoneGeometryBase
{
    public ZoneGeometry()
    {
    }
}

internal class ModeNames
{
    public const string ModeNothing = "Nothing";
    public const string ModeCrowd = "Crowd";
    public const string ModeQueue = "Queue";
}

internal class ZoneRecord
{
    public string Name;
    public FloatQuad Bounds;
    public int CntMed;
    public int CntMax;
}
abstract class ZoneGeometryBase
{
    public double OffsetX;
    public double OffsetY;
    public double Width;
    public double Height;
    public double Angle;
    public double Opacity;

    protected ZoneGeometryBase()
    {
    }
}
