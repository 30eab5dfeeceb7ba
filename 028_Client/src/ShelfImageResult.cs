/*
 * Holds a resized shelf image together with the size of the full frame it was cropped from; both
 * values are set only in the constructor.
 */
using System.Drawing;
using Gardalor;
using GUISDK;

internal class ShelfImageResult
{
	private Size _imageSize;
	private ImageData _image;

	public ShelfImageResult(
		ImageData image,
		Size imageSize
	) {
		Image = image;
		ImageSize = imageSize;
	}

	public Size ImageSize {
		get => _imageSize;
		private set => _imageSize = value;
	}

	public ImageData Image {
		get => _image;
		private set => _image = value;
	}
}
