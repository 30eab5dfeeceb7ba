/*
 * Geometry for the face selector. It fits the source image into a fixed display box, then works in
 * that scaled space to build a default face rectangle, a rectangle around detected landmarks and
 * the shading polygon around the face, and to convert between display and relative coordinates.
 * SetScaledImageSize must run first, because every other method reads ScaledImageSize, which stays
 * at zero size until then.
 */
#region

using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

#endregion

namespace FaceRecognition.Client.Common
{
    internal class FaceSelectorHelper
    {
        /// <summary>
        /// EllipseMargin keeps the default face rect this far from the edges.
        /// LandmarkRectEnlargeFactor multiplies the landmark spread to give the half side of the
        /// landmark-based rect.
        /// </summary>
        private const int EllipseMargin = 5;
        private const double LandmarkRectEnlargeFactor = 3;

        public FaceSelectorHelper(int width, int height)
        {
            ImageWidth = width;
            ImageHeight = height;
        }

        public double LandmarkDiameter => 12;
        public Size ScaledImageSize { get; private set; }
        public int ImageWidth { get; }
        public int ImageHeight { get; }
        
        /// <summary>
        /// Fits a currentWidth by currentHeight image into the ImageWidth by ImageHeight box and
        /// keeps the aspect ratio. It first scales the longer side to the box, then shrinks again
        /// if the other side still overflows. Example: a 300 by 200 box and an 800 by 600 image
        /// give 300 by 225 first, then 266.7 by 200.
        /// </summary>
        public void SetScaledImageSize(int currentWidth, int currentHeight)
        {
            Size newImageSize;
            if (currentWidth >= currentHeight)
            {
                var scale = (double)ImageWidth / currentWidth;
                newImageSize = new Size(ImageWidth, currentHeight * scale);
            }
            else
            {
                var scale = (double) ImageHeight/currentHeight;
                newImageSize = new Size(currentWidth * scale, ImageHeight);
            }
            if (newImageSize.Width > ImageWidth)
            {
                var scale = ImageWidth / newImageSize.Width;
                newImageSize = new Size(ImageWidth, newImageSize.Height * scale);
            }
            if (newImageSize.Height > ImageHeight)
            {
                var scale = ImageHeight/ newImageSize.Height;
                newImageSize = new Size(newImageSize.Width * scale, ImageHeight);
            }
            ScaledImageSize = newImageSize;
        }
        
        /// <summary>
        /// Divides by the scaled image size, so a rect in display coordinates becomes fractions of
        /// the image, which is the form CreateCroppedFrame expects.
        /// </summary>
        public Rect RelativeFaceRectangle(Rect faceRect)
        {
            var relativeRect = faceRect;
            relativeRect.Scale(1 / ScaledImageSize.Width, 1 / ScaledImageSize.Height);
            return relativeRect;
        }

        /// <summary>
        /// Lists the image bounds and then the face rectangle as one point sequence. Each outline
        /// starts and ends at its top-right corner, so the two are joined there and together trace
        /// the area between the image edge and the face.
        /// </summary>
        public PointCollection CreateBackgroundPolygonPoints(Rect faceRect)
        {
            var ownerWidth = ScaledImageSize.Width;
            var ownerHeight = ScaledImageSize.Height;

            var pointCollection = new PointCollection
            {
                new Point(ownerWidth, 0),
                new Point(ownerWidth, ownerHeight),
                new Point(0, ownerHeight),
                new Point(0, 0),
                new Point(ownerWidth, 0),
                faceRect.TopRight,
                faceRect.BottomRight,
                faceRect.BottomLeft,
                faceRect.TopLeft,
                faceRect.TopRight
            };

            return pointCollection;
        }
        /// <summary>
        /// A portrait image gets a square at the margin whose side is the width less both margins.
        /// Otherwise the side is the height less both margins, the square is centred horizontally,
        /// and left and top are at least EllipseMargin. Example: 400 by 300 gives left 50, top 5,
        /// side 290.
        /// </summary>
        public Rect GetDefaultFaceRect()
        {
            Rect faceRect;
            var width = ScaledImageSize.Width;
            var height = ScaledImageSize.Height;
            if (height > width)
            {
                faceRect = new Rect(5, 5, width - 2 * EllipseMargin, width - 2 * EllipseMargin);
            }
            else
            {
                var left = (width - height)/2;
                var top = (height - height)/2;
                var side = height - 2 * EllipseMargin;
                if (left < EllipseMargin) left = EllipseMargin;
                if (top < EllipseMargin) top = EllipseMargin;
                faceRect = new Rect(left, top, side, side);
            }
            return faceRect;
        }
        
        /// <summary>
        /// Builds a square centred on the landmarks' bounding box, with a half side of three times
        /// the box's larger dimension, cut down so the square stays inside the scaled image.
        /// Example: eyes at (100,100) and (140,100), mouth corners at (105,150) and (135,150),
        /// image 300 by 300: the centre is (120,125), the half side of 150 is limited to 120, and
        /// the rect is (0,5,240,240).
        /// </summary>
        public Rect GetFaceRectByLandmarks(Point leftEye, Point rightEye, Point leftMouth, Point rightMouth)
        {
            var minX = leftEye.X < leftMouth.X ? leftEye.X : leftMouth.X;
            var maxX = rightEye.X > rightMouth.X ? rightEye.X : rightMouth.X;
            var minY = leftEye.Y < rightEye.Y ? leftEye.Y : rightEye.Y;
            var maxY = leftMouth.Y > rightMouth.Y ? leftMouth.Y : rightMouth.Y;

            var width = maxX - minX;
            var height = maxY - minY;
            var centerX = (maxX + minX) / 2;
            var centerY = (maxY + minY) / 2;

            var side = Math.Max(width, height) * LandmarkRectEnlargeFactor;

            var leftMargin = Math.Min(centerX, ScaledImageSize.Width - centerX);
            var topMargin = Math.Min(centerY, ScaledImageSize.Height - centerY);
            side = Math.Min(leftMargin, side);
            side = Math.Min(topMargin, side);

            var left = centerX - side;
            var top = centerY - side;

            var rect = new Rect(left, top, side * 2, side * 2);
            return rect;
        }

        /// <summary>
        /// landmark is relative to faceAbsRect. Subtracting half of LandmarkDiameter gives the
        /// top-left corner of a marker of that diameter centred on the point.
        /// </summary>
        public Point GetAbsLandmark(PointF landmark, Rect faceAbsRect)
        {
            var point = new Point(faceAbsRect.X + landmark.X * faceAbsRect.Width - LandmarkDiameter / 2,
                faceAbsRect.Y + landmark.Y * faceAbsRect.Height - LandmarkDiameter / 2);
            return point;
        }
    }
}
