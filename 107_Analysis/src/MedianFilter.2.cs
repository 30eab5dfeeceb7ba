/*
 * Median-filters a three-channel byte buffer into a new buffer, taking for each channel the middle
 * value of the sorted square window of side 2 * kernelHalfWidth + 1. The input is not changed, and
 * a border kernelHalfWidth pixels wide stays zero.
 */
using System;

public static class MedianFilter {
	public static unsafe byte[] ApplyMedianFilter(int width, int height, byte[] rgb24, int kernelHalfWidth) {
		var rgb24Share = new byte[width * height * 3];
		var rarr2 = new byte[(kernelHalfWidth * 2 + 1) * (kernelHalfWidth * 2 + 1)];
		var garr2 = new byte[(kernelHalfWidth * 2 + 1) * (kernelHalfWidth * 2 + 1)];
		var barr2 = new byte[(kernelHalfWidth * 2 + 1) * (kernelHalfWidth * 2 + 1)];
		fixed (byte* inRawBytes = &rgb24[0]) {
			fixed (byte* outRawBytes = &rgb24Share[0]) {
				for (var y = kernelHalfWidth; y < height - kernelHalfWidth; y++) {
					for (var x = kernelHalfWidth; x < width - kernelHalfWidth; x++) {
						var index = 0;
						for (var i = y - kernelHalfWidth; i <= y + kernelHalfWidth; i++) {
							for (var j = x - kernelHalfWidth; j <= x + kernelHalfWidth; j++) {
								var pos1 = (i * width + j) * 3;
								rarr2[index] = inRawBytes[pos1];
								garr2[index] = *(inRawBytes + pos1 + 1);
								barr2[index] = *(inRawBytes + pos1 + 2);
								index++;
							}
						}

						// With kernelHalfWidth 1 each window holds 9 values, so index 4 is the
						// median. Each scratch array is fully refilled before it is sorted, so
						// sorting in place carries nothing into the next window.
						var middle = rarr2.Length / 2;
						Array.Sort(barr2);
						Array.Sort(rarr2);
						Array.Sort(garr2);
						var rval = rarr2[middle];
						var gval = garr2[middle];
						var bval = barr2[middle];

						var pos2 = (y * width + x) * 3;
						outRawBytes[pos2] = rval;
						*(outRawBytes + pos2 + 1) = gval;
						*(outRawBytes + pos2 + 2) = bval;
					}
				}
			}
		}

		return rgb24Share;
	}
}
