/*
 * Converts between WPF Color values and packed 32-bit ARGB integers, and builds a DrawingBrush
 * that paints a list of colors as equal-width vertical stripes. GetIntFromColor packs alpha into
 * the top byte, then red, green and blue, and GetColorFromInt unpacks that same layout.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace PlateRecognition.Client.Common
{
    public static class BrushColorIntConverterHelper
    {
        public static DrawingBrush GetBrushFromColor(this List<Color> colors)
        {
            double width = 200;
            double height = 200;
            var group = new DrawingGroup();

            double tileWidth = width;
            if (colors.Count > 0)
                tileWidth = width / (double)colors.Count;
            int iteration = 0;

            double tileHeight = height;
            // With an empty list, one zero-size transparent rectangle is added so the group still
            // has a child drawing.
            if (colors.Count == 0)
            {
                var emptyGd = new GeometryDrawing(new SolidColorBrush(Colors.Transparent),
                    new Pen(Brushes.Black, 0.0),
                    new RectangleGeometry(new Rect(0, 0, 0, 0)));
                group.Children.Add(emptyGd);
            }
            foreach (var col in colors)
            {
                var rectangleDrawing = new GeometryDrawing(
                    new SolidColorBrush(col),
                    new Pen(Brushes.Black, 0.0),
                    new RectangleGeometry(new Rect(iteration * tileWidth, 0, tileWidth, tileHeight)));
                group.Children.Add(rectangleDrawing);
                iteration++;
            }

            var drawingBrush = new DrawingBrush();
            drawingBrush.Opacity = 1;
            drawingBrush.Drawing = group;


            return drawingBrush;

        }

        public static Color GetColorFromInt(this int color)
        {
            // Each cast keeps only the low 8 bits of the shifted value. For example, 0x80FF0000
            // yields A=0x80, R=0xFF, G=0 and B=0.
            return Color.FromArgb((byte)(color >> 24), //A(lpha)
                                    (byte)(color >> 16), //R(ed)
                                    (byte)(color >> 8), //G(reen)
                                    (byte)(color));//B(lue)
        }

        public static int GetIntFromColor(Color color)
        {
            // When alpha is 0x80 or higher, the shift into the top byte sets the sign bit, so the
            // result is negative.
            return color.A << 24 | color.R << 16 | color.G << 8 | color.B;
        }
    }
}
