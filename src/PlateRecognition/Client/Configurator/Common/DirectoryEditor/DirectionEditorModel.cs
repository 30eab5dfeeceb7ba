namespace PlateRecognition.Client.Configurator.Common.DirectoryEditor
{
	using System.Windows.Media.Imaging;

	/// <summary>
	/// Reuses one bitmap per frame size so that each frame only copies pixels.
	/// </summary>
	internal class DirectionEditorModel
	{
		private WriteableBitmap _wBmp;
		public WriteableBitmap OnNewFrameCame (int width, int height, int offset, int stride, byte[] pixels, int bpp)
		{
			// Creating the bitmap might be heavy, so we only do it if it's not the same size as the one we already have
			if (_wBmp == null || _wBmp.Width != width || _wBmp.Height != height)
			{
				_wBmp = new WriteableBitmap (width, height, 96, 96, System.Windows.Media.PixelFormats.Bgr24, null);
			}

			// Update the pixels in the bitmap
			_wBmp.WritePixels (new System.Windows.Int32Rect (0, 0, width, height),
				pixels,
				stride, 0);

			// The same instance is returned while the size is unchanged.
			return _wBmp;
		}
	}
}
