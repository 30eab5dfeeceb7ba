using System.Windows;

namespace GUISDK.Controls.Polygon
{
    /// <summary>The zone polygon editor's news: the zone of that index now has these points (0..1 of the frame).</summary>
    public class PolygonChangedEventArgs
    {
        public PolygonChangedEventArgs(int zoneIndex, Point[] points)
        {
            ZoneIndex = zoneIndex;
            Points = points;
        }

        public int ZoneIndex { get; private set; }

        public Point[] Points { get; private set; }
    }
}
