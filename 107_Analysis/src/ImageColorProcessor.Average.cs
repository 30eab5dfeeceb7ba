using System.Drawing;

public partial class ImageColorProcessor
{
    /// <summary>
    /// The mean colour of a packed BGR frame (offset 0 blue, 2 red), the measure CorrectWhiteBalance
    /// compares with its grey target.
    /// </summary>
    private static Color GetAverageColor(byte[] pixels, int width, int height)
    {
        int count = width * height;
        long blue = 0, green = 0, red = 0;
        for (int i = 0; i < count * 3; i += 3)
        {
            blue += pixels[i];
            green += pixels[i + 1];
            red += pixels[i + 2];
        }
        if (count == 0)
            return Color.FromArgb(255, 0, 0, 0);
        return Color.FromArgb(255, (int)(red / count), (int)(green / count), (int)(blue / count));
    }
}
