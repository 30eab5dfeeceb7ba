/*
 * Maps a joystick point with coordinates from -7 to 7 onto frame pixels; for example (0,0) on
 * 1920x1080 gives (960,540).
 */
using System;

using Size = System.Windows.Size;
using Point = System.Windows.Point;

static class PtzCoordinateConverter
{
    public static Point ConvertCenter(Point joystickCoords, Size resolution)
    {
        var jX = joystickCoords.X + 7;
        var jY = Math.Abs(joystickCoords.Y - 7);

        var k1 = jX / 14.0;

        var k2 = jY / 14.0;

        int oX = (int)(resolution.Width * k1);

        int oY = (int)(resolution.Height * k2);

        return new Point(oX, oY);
    }
}
