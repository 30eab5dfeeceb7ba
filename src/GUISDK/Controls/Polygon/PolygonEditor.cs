using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GUISDK.Controls.Polygon
{
    /// <summary>
    /// GUISDK's zone polygons over the picture (used by 028's caller, ShelfFullnessVisualiser: a canvas of the picture's
    /// size, the zones' points 0..1 of it). Read-only, the polygons are only drawn; the editing view that raises
    /// PolygonEditorVm's changes is not in the source.
    /// </summary>
    public class PolygonEditor : Canvas
    {
        public PolygonEditor()
        {
        }

        public PolygonEditor(Size size, IEnumerable<ZonePolygon> polygons, bool isReadOnly)
        {
            Width = size.Width;
            Height = size.Height;
            IsHitTestVisible = !isReadOnly;
            foreach (var zone in polygons)
            {
                var shape = new System.Windows.Shapes.Polygon
                {
                    Stroke = Brushes.Yellow,
                    StrokeThickness = 2,
                    Points = new PointCollection(zone.Points.Select(p => new Point(p.X * size.Width, p.Y * size.Height))),
                    ToolTip = zone.Name
                };
                Children.Add(shape);
            }
        }
    }
}
