using System.Windows;
using Gardalor.Analysis;

/// <summary>
/// Where the settings editor draws the perspective's two samples on a picture of the given size: sample A stands at a
/// third of the width, B at two thirds, each from its foot (Y, 0..1 of the height) up by its height (H, 0..1).
/// </summary>
public static class PerspectiveScreenCoords
{
    public static void GetScreenCoords(this BasePerspectiveInitialiseSettings settings, Size imageSize,
        out Point upA, out double downA, out Point upB, out double downB)
    {
        var s = settings ?? new BasePerspectiveInitialiseSettings();
        downA = s.Y1 * imageSize.Height;
        downB = s.Y2 * imageSize.Height;
        upA = new Point(imageSize.Width / 3, downA - s.H1 * imageSize.Height);
        upB = new Point(imageSize.Width * 2 / 3, downB - s.H2 * imageSize.Height);
    }
}
