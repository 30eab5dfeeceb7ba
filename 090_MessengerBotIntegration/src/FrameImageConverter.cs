using System.Drawing;
using System.Drawing.Imaging;

/// <summary>
/// Brings a decoded frame into a pixel format the JPEG encoder takes (24-bit RGB) before the messenger's frame is saved.
/// </summary>
internal static class FrameImageConverter
{
	public static bool NeedsConversion(Bitmap frame)
	{
		return frame.PixelFormat != PixelFormat.Format24bppRgb && frame.PixelFormat != PixelFormat.Format32bppRgb && frame.PixelFormat != PixelFormat.Format32bppArgb;
	}

	/// <summary>A 24-bit RGB copy of the frame; the caller disposes both.</summary>
	public static Bitmap Convert(Bitmap frame)
	{
		var converted = new Bitmap(frame.Width, frame.Height, PixelFormat.Format24bppRgb);
		using (var graphics = Graphics.FromImage(converted))
			graphics.DrawImage(frame, 0, 0, frame.Width, frame.Height);
		return converted;
	}
}
