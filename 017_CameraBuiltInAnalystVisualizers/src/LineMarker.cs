/*
 * Holds one numbered line for drawing: two end points, an offset, and a pen and index label whose
 * colour marks highlighting. The index is fixed, SetGeometry moves the line, and BorderPen and
 * Label stay null until SetHighlighted is first called.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;

public class LineMarker
{
    public LineMarker(int index, Point point1, Point point2, double offsetX = 0d, double offsetY = 0d)
    {
        Index = index;
        Point1 = point1;
        Point2 = point2;
        OffsetX = offsetX;
        OffsetY = offsetY;
    }

    public int Index { get; }

    public Point Point1 { get; private set; }

    public Point Point2 { get; private set; }

    public double OffsetX { get; private set; }

    public double OffsetY { get; private set; }

    public Pen BorderPen { get; private set; }

    public FormattedText Label { get; private set; }

    /// <summary>
    /// Highlighted markers use red and others blue. The label is the index in Verdana at size 20
    /// with invariant culture, and the pen is two units wide in the same colour.
    /// </summary>
    public void SetHighlighted(bool highlighted)
    {
        var brush = highlighted ? Brushes.Red : Brushes.Blue;
        Label = new FormattedText(Index.ToString(), CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
            new Typeface("Verdana"), 20d, brush);
        BorderPen = new Pen(brush, 2d);
    }

    public void SetGeometry(Point point1, Point point2, double offsetX, double offsetY)
    {
        Point1 = point1;
        Point2 = point2;
        OffsetX = offsetX;
        OffsetY = offsetY;
    }
}
