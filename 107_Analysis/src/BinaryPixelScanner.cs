/*
 * Scans a bitmap row by row with GetPixel and appends the row-major index j * width + i of each
 * pure white pixel to the first list and each pure black pixel to the second. Only RGB is
 * compared, so alpha is ignored, and the lists are appended to without being cleared.
 */
using System.Collections.Generic;
using System.Drawing;

public static class BinaryPixelScanner {
	public static readonly Color WhiteColor = Color.White;

	public static readonly Color BlackColor = Color.Black;

	public static void FindPixelIndices(Bitmap obj, List<int> whiteContourCoords,
		List<int> blackControuCoords) {
		int width = obj.Width;
		int height = obj.Height;
		int pos = 0;

		for (int j = 0; j < height; j++)
		for (int i = 0; i < width; i++) {
			pos = j * obj.Width + i;

			Color pixel = obj.GetPixel(i, j);
			if (pixel.R == WhiteColor.R &&
			    pixel.B == WhiteColor.B &&
			    pixel.G == WhiteColor.G)
				whiteContourCoords.Add(pos);
			if (pixel.R == BlackColor.R &&
			    pixel.B == BlackColor.B &&
			    pixel.G == BlackColor.G)
				blackControuCoords.Add(pos);
		}
	}
}
