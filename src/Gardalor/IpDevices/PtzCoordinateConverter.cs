/*
 * Converts between pixel positions and a PTZ scale of 0 to 62. ScaleToRange computes
 * value·62/range, so a value of 50 in a range of 124 gives 25.
 */
using System;
using System.Drawing;

// ReSharper disable once CheckNamespace
namespace Gardalor.IpDevices
{
    internal class PtzCoordinateConverter
    {
        private const int MaxPtzValue = 62;

        public static int ScaleToRange(int value, int range)
        {
            double scale = (double) range/MaxPtzValue;
            int result = (int) (value/scale);
            return result;
        }

        public static Point ToPtzPoint(Size size, Point point)
        {
            int x = ToPtzCoordinate(size.Width, point.X);
            int y = ToPtzCoordinate(size.Height, point.Y);
            Point result = new Point(x, y);
            return result;
        }

        private static int ToPtzCoordinate(int length, int position)
        {
            int half = length/2;
            // Distance from the centre as a share of half the length, times 62 and made positive,
            // so both sides map alike: a width of 640 with x at 160 gives 31, and either edge
            // gives 62.
            int result = (int) Math.Abs((double) (half - position)/half*MaxPtzValue);
            return result;
        }
    }
}
