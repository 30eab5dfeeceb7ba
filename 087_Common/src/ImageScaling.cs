/*
 * Shrinks a size so its longer side equals maxSide while keeping the aspect ratio; a size whose
 * sides are both under maxSide comes back unchanged.
 */
using System.Drawing;

public static class ImageScaling
{
    public static Size ScaleToFit(Size size, int maxSide)
    {
        if (size.Width < maxSide && size.Height < maxSide)
            return size;
        
        bool isWidthBigger = size.Width >= size.Height;

        if (isWidthBigger)
        {
            // Example: 1920x1080 with maxSide 640 gives 1080/1920*640 = 360, so 640x360; the int
            // cast truncates any fraction.
            int newHeight = (int) ((float) size.Height / (float) size.Width * maxSide);
            return new Size(maxSide, newHeight);
        }

        int newWidth = (int) ((float) size.Width / (float) size.Height * maxSide);

        return new Size(newWidth, maxSide);
    }
}
