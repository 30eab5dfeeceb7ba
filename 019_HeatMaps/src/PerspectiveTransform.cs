using System;
using System.Drawing;

/// <summary>
/// Draws a picture into a quadrilateral (a projective transform of its rectangle): the result starts at (0, 0), reaches
/// the quadrilateral's farthest corner and is transparent outside it.
/// </summary>
public static class PerspectiveTransform
{
    public static Bitmap Transform(Bitmap source, Point topLeft, Point topRight, Point bottomLeft, Point bottomRight)
    {
        int width = Math.Max(Math.Max(topLeft.X, topRight.X), Math.Max(bottomLeft.X, bottomRight.X));
        int height = Math.Max(Math.Max(topLeft.Y, topRight.Y), Math.Max(bottomLeft.Y, bottomRight.Y));
        if (source == null || width <= 0 || height <= 0)
            return null;
        // The unit square's corners (0,0), (1,0), (1,1), (0,1) go to TL, TR, BR, BL: x = (a u + b v + c) / (g u + h v + 1).
        double x0 = topLeft.X, y0 = topLeft.Y, x1 = topRight.X, y1 = topRight.Y;
        double x2 = bottomRight.X, y2 = bottomRight.Y, x3 = bottomLeft.X, y3 = bottomLeft.Y;
        double sx = x0 - x1 + x2 - x3, sy = y0 - y1 + y2 - y3;
        double dx1 = x1 - x2, dx2 = x3 - x2, dy1 = y1 - y2, dy2 = y3 - y2;
        double den = dx1 * dy2 - dx2 * dy1;
        if (Math.Abs(den) < 1e-9)
            return null;
        double g = (sx * dy2 - dx2 * sy) / den, h = (dx1 * sy - sx * dy1) / den;
        double a = x1 - x0 + g * x1, b = x3 - x0 + h * x3, c = x0;
        double d = y1 - y0 + g * y1, e = y3 - y0 + h * y3, f = y0;
        // Its inverse (the adjugate) takes a result pixel back to (u, v) of the source.
        double A = e - f * h, B = c * h - b, C = b * f - c * e;
        double D = f * g - d, E = a - c * g, F = c * d - a * f;
        double G = d * h - e * g, H = b * g - a * h, I = a * e - b * d;
        var result = new Bitmap(width, height);
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
            {
                double w = G * x + H * y + I;
                if (Math.Abs(w) < 1e-12)
                    continue;
                double u = (A * x + B * y + C) / w, v = (D * x + E * y + F) / w;
                if (u < 0 || u >= 1 || v < 0 || v >= 1)
                    continue;
                result.SetPixel(x, y, source.GetPixel((int)(u * source.Width), (int)(v * source.Height)));
            }
        return result;
    }
}
