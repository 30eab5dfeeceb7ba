/*
 * Builds a small preview of one shelf zone. It takes a frame from the provider and crops it to the
 * bounding box of the zone polygon, whose coordinates are fractions of the frame size. It then
 * resizes the crop to the size ScaleToFit derives from the crop and 300, using GDI+ bicubic
 * resampling. The result holds the resized crop together with the size of the whole frame.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Gardalor;
using GUISDK;

internal class ShelfImageFinder : IShelfImageFinder
{
	private readonly IShelfPhotoProvider _frameProvider;

	public ShelfImageFinder(IShelfPhotoProvider frameProvider) {
		_frameProvider = frameProvider;
	}

	/// <summary>
	///   Возвращает маленькую картинку стеллажа.
	/// </summary>
	/// <param name="zone">Описанная зона стеллажа.</param>
	/// <returns>Маленькая картинка стеллажа.</returns>
	public ShelfImageResult FindShelfImage(ZonePolygon zone, bool useArchive) {
		// The flag selects the source: true calls GetShelfImage (the viewer's current frame),
		// false calls GetArchivedShelfImage (the last frame from the callback).
		var lastCorrectedFrame =
			useArchive ? _frameProvider.GetShelfImage() : _frameProvider.GetArchivedShelfImage();
		// If the provider has no frame yet, the caller gets null instead of a result.
		if (lastCorrectedFrame is null) return null;
		var r = PolygonBoundsHelper.GetBoundingBox(zone.Points);
		var width = lastCorrectedFrame.Width;
		var height = lastCorrectedFrame.Height;
		// Fractions become pixels with truncation, e.g. Left 0.25 and Width 0.5 on a 1920-wide
		// frame give x = 480 and width2 = 960.
		var x = (int) (r.Left * width);
		var y = (int) (r.Top * height);
		var width2 = (int) (r.Width * width);
		var height2 = (int) (r.Height * height);
		var imageSourceBoundary = new Rectangle(x, y, width2, height2);
		var imageDataF17 = ImageDataTools.Crop(lastCorrectedFrame, imageSourceBoundary);
		var originSize =
			ImageScaling.ScaleToFit(
				new Size(imageDataF17.Width, imageDataF17.Height), 300);
		// The full frame size is kept, not the crop size, so callers can relate the preview to the
		// source frame.
		var sourceSize = new Size(width, height);
		var bitmapSource =
			ResizeImage(imageDataF17, originSize);
		return new ShelfImageResult(bitmapSource, sourceSize);
	}

	private static ImageData ResizeImage(ImageData image, Size size) {
		// Rows are made contiguous before conversion to a Bitmap, and the original timestamp is
		// carried into the resized image.
		image = ImageDataTools.RemoveStridePadding(image);
		return
			ImageDataTools.ToImageData(
				ResizeBitmap(ImageConversion.ToBitmap(image), size.Width,
					size.Height), image.Timestamp);
	}

	/// <summary>
	/// SourceCopy overwrites destination pixels instead of blending them. TileFlipXY mirrors edge
	/// pixels when the bicubic filter samples past the source border, which avoids dark fringes
	/// along the edges.
	/// </summary>
	private static Bitmap ResizeBitmap(System.Drawing.Image image, int width, int height) {
		var rectangle = new Rectangle(0, 0, width, height);
		var bitmap = new Bitmap(width, height);
		// The source DPI is copied so the new bitmap keeps the same resolution as the image it
		// replaces.
		bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
		using var graphics = Graphics.FromImage(bitmap);
		using var imageAttributes = new ImageAttributes();
		graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
		graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
		graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
		graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
		graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
		imageAttributes.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
		graphics.DrawImage(image, rectangle, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
		return bitmap;
	}
}
