/*
 * Settings for one shelf zone: id, name, polygon, threshold, check interval, source image size,
 * and an optional empty-shelf image kept as raw bytes, size and stride. The constructor copies the
 * polygon array but keeps the image byte array as passed. EmptyShelf rebuilds an ImageData from
 * those parts on each read, or gives null when no image was supplied.
 */
using System;
using System.Drawing;
using System.Windows;
using Gardalor;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace ShelfFullness.Common
{
    [Serializable, GardalorSerializable]
    public sealed class ShelfFullnessZone
    {
        private readonly Point[] _polygonPoints;
        private readonly Threshold _emptynessThreshold;
        private readonly CheckInterval _checkInterval;
        private readonly byte[] _emptyShelfBytes;
        private readonly Size _emptyShelfSize;
        private readonly int _emptyShelfStride;
        private readonly Size _sourceImageSize;
        private readonly Guid _id;
        private readonly string _name;

        public ShelfFullnessZone(Guid id, Point[] polygonPoints, string name, Threshold emptynessThreshold, CheckInterval checkInterval, ImageData emptyShelf, Size sourceImageSize)
        {
            _id = id;
            _name = name;
            _emptynessThreshold = emptynessThreshold;
            _checkInterval = checkInterval;
            _sourceImageSize = sourceImageSize;
            
            int polyLength = polygonPoints.Length;
            _polygonPoints = new Point[polyLength];
            // The copy means later edits to the caller's array don't reach the zone; a null
            // polygonPoints throws on Length above.
            Array.Copy(polygonPoints, _polygonPoints, polyLength);
      
            // A null image is stored as Size.Empty, zero stride and an empty array, which
            // EmptyShelf reads back as no image.
            if (emptyShelf == null)
            {
                _emptyShelfSize = Size.Empty;
                _emptyShelfBytes = new byte[0];
                _emptyShelfStride = 0;
            }
            else
            {
                _emptyShelfSize = new Size(emptyShelf.Width, emptyShelf.Height);
                _emptyShelfBytes = emptyShelf.Data;
                _emptyShelfStride = emptyShelf.Stride;
            }
        }

        public Threshold EmptynessThreshold => _emptynessThreshold;

        public CheckInterval CheckInterval => _checkInterval;

        /// <summary>
        /// Each read builds a new ImageData stamped with the current UTC time and the constant 24;
        /// an image of width and height zero would also read back as null.
        /// </summary>
        public ImageData EmptyShelf => (_emptyShelfSize != Size.Empty) ? new ImageData(_emptyShelfSize.Width, _emptyShelfSize.Height, _emptyShelfBytes, DateTime.UtcNow, 24, _emptyShelfStride) : (ImageData) null;

        public Size SourceImageSize => _sourceImageSize;

        public Guid Id => _id;

        public string Name => _name;

        public Point[] PolygonPoints => _polygonPoints;
    }
}
