using Gardalor;

// ReSharper disable once CheckNamespace
public interface ICropper
{
    /// <summary>
    /// Crops to the rectangle, with the polygon further shaping the region.
    /// </summary>
    byte[] Crop(
        ImageData image,
        System.Drawing.Rectangle area,
        System.Drawing.Point[] polygon);
}
