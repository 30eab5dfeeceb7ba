/*
 * Converts colors to and from packed 32-bit ARGB integers, and turns a color list into a brush of
 * equal-width vertical stripes laid across a 200 by 200 area. The brush's drawing group holds one
 * rectangle per color, placed left to right in list order.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace FaceRecognition.Client
{
    internal static class BrushColorIntConverterHelper
    {
        public static DrawingBrush GetBrushFromColor(this List<Color> colors)
        {
            int counter = 0;
            DrawingBrush brush = new DrawingBrush();
            DrawingGroup drawingGroup = new DrawingGroup();

            double dd = 200;
            if (colors.Count > 0)
            {
                // The 200-unit width is split evenly. For example, 4 colors give stripes 50 wide,
                // and stripe i starts at x = i * 50.
                dd = 200.0 / colors.Count;
            }
            if (colors.Count == 0)
            {
                // An empty list still gets one zero-size transparent rectangle, so the drawing
                // group is never empty.
                GeometryDrawing d = new GeometryDrawing(
                        new SolidColorBrush(Colors.Transparent),
                        new Pen(Brushes.Black, 0.0),
                        new RectangleGeometry(new Rect(0, 0, 0, 0)));
                drawingGroup.Children.Add(d);
            }
            foreach (Color color in colors)
            {
                GeometryDrawing drawing = new GeometryDrawing(
                        new SolidColorBrush(color), 
                        new Pen(Brushes.Black, 0.0),
                        new RectangleGeometry(new Rect(counter*dd, 0, dd, 200)));
                drawingGroup.Children.Add(drawing);
                counter++;
            }

            brush.Opacity = 1;
            brush.Drawing = drawingGroup;
            return brush;
        }

        public static Color GetColorFromInt(this int color)
        {
            // Each shift is cast to a byte, which keeps only the low 8 bits, so the sign extension
            // on negative ints does not leak into the channels.
            return Color.FromArgb(
                (byte)(color >> 24), 
                (byte)(color >> 16 & 255), 
                (byte)(color >> 8 & 255), 
                (byte)(color & 255));
        }

        public static int GetIntFromColor(Color color)
        {
            // This is the inverse of GetColorFromInt. An alpha of 128 or more sets the sign bit,
            // giving a negative int that still round-trips.
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
