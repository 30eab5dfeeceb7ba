/*
 * Estimates a colour cast from the average colour that CalcColorOfTopRect returns for the buffer.
 * When the cast is mild, each channel of rgb24 is divided in place by its ratio; the ratios go out
 * through the ref parameters and the average colour is returned.
 */
using System.Drawing;
using Gardalor.Analysis;

public static partial class ColorNormalizer {
	public static unsafe Color NormalizeColors(MotionMap staticMap, byte[] rgb24, int width, int height,
		ref double red, ref double green, ref double blue) {
		int rgb24Size = width * height * 3;
		Color activeColor = Color.FromArgb(255, 200, 200, 200);

		double redRatio = 0;
		double greenRatio = 0;
		double blueRatio = 0;

		//Подсчитаем уровень освещённости.
		Color averageColor = Color.FromArgb(255, 0, 0, 0);

		averageColor = CalcColorOfTopRect(rgb24, width, height);

		if (averageColor.R > 0 || averageColor.B > 0 || averageColor.G > 0)
		{
			// Ratios compare the average with grey 200 after matching total brightness, then are
			// damped by 0.7. For example, an average of (100,120,80) gives scale 2 and ratios 1.0,
			// 1.2 and 0.8, which are damped to 1.0, 1.14 and 0.86.
			double scale = (double)(activeColor.R + activeColor.G + activeColor.B) /
			               (averageColor.R + averageColor.G + averageColor.B);
			redRatio = scale * averageColor.R / activeColor.R;
			greenRatio = scale * averageColor.G / activeColor.G;
			blueRatio = scale * averageColor.B / activeColor.B;
			redRatio = (redRatio - 1) * 0.7 + 1;
			greenRatio = (greenRatio - 1) * 0.7 + 1;
			blueRatio = (blueRatio - 1) * 0.7 + 1;
		}

		//Если на входном кадре стало сильно темнее или светлее, то оставляем прежнюю яркость
		if (redRatio > 0.8 && redRatio < 1.2 && greenRatio > 0.8 && greenRatio < 1.2 && blueRatio > 0.8 && blueRatio < 1.2)
		{
			fixed (byte* inRawBytes = rgb24)
			{
				byte bval, gval, rval;
				double bval2, gval2, rval2;
				for (int i = 0; i < rgb24Size; i += 3)
				{
					bval = inRawBytes[i];
					gval = *(inRawBytes + i + 1);
					rval = *(inRawBytes + i + 2);

					// Offset 0 is divided by blueRatio and offset 2 by redRatio, each capped at
					// 255 and truncated to a byte.
					rval2 = bval;
					rval2 = rval2 / blueRatio;
					if (rval2 > 255)
						rval2 = 255;
					bval = (byte)rval2;

					gval2 = gval;
					gval2 = gval2 / greenRatio;
					if (gval2 > 255)
						gval2 = 255;
					gval = (byte)gval2;

					bval2 = rval;
					bval2 = bval2 / redRatio;
					if (bval2 > 255)
						bval2 = 255;
					rval = (byte)bval2;

					inRawBytes[i] = bval;
					inRawBytes[i + 1] = gval;
					inRawBytes[i + 2] = rval;
				}
			}
		}

		// Ratios are written out even when they fall outside the range and are not applied; a
		// black average leaves all three at 0.
		red = redRatio;
		green = greenRatio;
		blue = blueRatio;

		return averageColor;
	}
}
