/// <summary>
/// Turns raw 24-bit BGR pixels into a System.Drawing bitmap.
/// </summary>
public interface IBitmapConverter
{
	System.Drawing.Bitmap ToBitmap(int width, int height, byte[] pixels, int stride);
}
