/*
 * Geometry helpers for face rectangles stored as fractions of a frame (0 to 1) and converted to
 * pixels. EnlargeRectInsideBoundingRect maps a rect given relative to a bounding rect into frame
 * fractions. It then grows that rect around its centre, pulls it back inside the unit square and
 * can restore its original aspect ratio. GetAbsRectangle turns fractions into whole pixels, and
 * MakeRectangleSquare equalises pixel width and height around the rect's centre.
 */
using System;
using System.Drawing;
using System.Windows;

namespace FaceRecognition.Common
{
	public static class CommonFaceUtils
	{
		public static Rect EnlargeRectInsideBoundingRect(
									Rect boundingRect
									, Rect rectInsideBoundingRect
									, double enlargeFactor = 1.5
									, bool snapToSquare = false)
		{
			// Maps the inner rect from bounding-rect fractions to frame fractions: with bounding
			// (0.5,0,0.5,1) and inner X 0.2, resultX is 0.2*0.5+0.5 = 0.6.
			double resultX = rectInsideBoundingRect.X * boundingRect.Width + boundingRect.X;
			double resultY = rectInsideBoundingRect.Y * boundingRect.Height + boundingRect.Y;
			double resultWidth = boundingRect.Width * rectInsideBoundingRect.Width;
			double resultHeight = boundingRect.Height * rectInsideBoundingRect.Height;
			var initRect = new Rect(resultX, resultY, resultWidth, resultHeight);

			// The ratio of the unenlarged rect is kept for the aspect-restoring branch at the end.
			double ratio = resultWidth / resultHeight;

			// Growth is split between both sides so the centre stays put: X 0.4, width 0.2 and
			// factor 1.5 give X 0.35 and width 0.3.
			resultX -= 0.5 * resultWidth * (enlargeFactor - 1);
			resultY -= 0.5 * resultHeight * (enlargeFactor - 1);
			resultWidth *= enlargeFactor;
			resultHeight *= enlargeFactor;

			// Clipping at the left shrinks the width by twice the overflow so the centre is kept:
			// X -0.05 with width 0.3 becomes X 0 with width 0.2.
			if (resultX < 0)
			{
				resultWidth += 2 * resultX;
				resultX = 0;
			}

			if (resultY < 0)
			{
				resultHeight += 2 * resultY;
				resultY = 0;
			}

			// Right overflow is removed the same way: X 0.8 with width 0.3 overflows by 0.1 and
			// becomes X 0.9 with width 0.1, centre still 0.95.
			if (resultX + resultWidth > 1)
			{
				var substractValue = resultX + resultWidth - 1;
				resultX += substractValue;
				resultWidth -= substractValue * 2;
			}

			if (resultY + resultHeight > 1)
			{
				var substractValue = resultY + resultHeight - 1;
				resultY += substractValue;
				resultHeight -= substractValue * 2;
			}

			// The branch below does not force 1:1; it restores the width-to-height ratio of the
			// unenlarged rect by shortening the longer side and recentring it on that rect's
			// centre.
			if (!snapToSquare)
				return new Rect(resultX, resultY, resultWidth, resultHeight);

			var supposeWidth = resultHeight * ratio;
			if (resultWidth > supposeWidth)
			{
				var newWidth = resultHeight * ratio;
				resultX = initRect.X + initRect.Width / 2 - newWidth / 2;
				resultWidth = newWidth;
			}
			else if (supposeWidth > resultWidth)
			{
				var supposeHeight = resultWidth / ratio;
				resultY = initRect.Y + initRect.Height / 2 - supposeHeight / 2;
				resultHeight = supposeHeight;
			}

			return new Rect(resultX, resultY, resultWidth, resultHeight);
		}

		/// <summary>
		/// Scales fractions by the pixel size and truncates toward zero: (0.25,0.5,0.5,0.25) in
		/// 640x480 gives (160,240,320,120).
		/// </summary>
		public static Rectangle GetAbsRectangle(Rect relRect, int width, int height)
		{
			return new Rectangle((int)(relRect.X * width),
								 (int)(relRect.Y * height),
								 (int)(relRect.Width * width),
								 (int)(relRect.Height * height));
		}

		/// <summary>
		/// In pixels, a rect wider than tall gets a height equal to its width, centred vertically,
		/// with the top clamped to 0 and the bottom clipped at the frame edge. Otherwise its width
		/// becomes its height in the same way horizontally, and clipping can leave the result
		/// non-square.
		/// </summary>
		public static Rect MakeRectangleSquare(
			Rect rect,
			int width,
			int height)
		{
			var absRectWidth = rect.Width * width;
			var absRectHeight = rect.Height * height;

			if (absRectWidth > absRectHeight)
			{
				// This is the vertical centre: (0.1,0.2,0.5,0.1) in 100x100 gives centre 25, new
				// top 0 and height 50, so the result is (0.1,0,0.5,0.5).
				var topCoordinate = (rect.Y * height) + absRectHeight / 2;
				var newTop = Math.Max(0, topCoordinate - absRectWidth / 2);
				var newHeight = (newTop + absRectWidth) > height ? (height - newTop) : absRectWidth;
				return new Rect(rect.X, newTop / height, absRectWidth / width, newHeight / height);
			}

			var leftCoordinate = rect.X * width + absRectWidth / 2;
			var newLeft = Math.Max(0, leftCoordinate - absRectHeight / 2);
			var newWidth = (newLeft + absRectHeight) > width ? (width - newLeft) : absRectHeight;
			return new Rect(newLeft / width, rect.Y, newWidth / width, absRectHeight / height);
		}
	}
}
