/*
 * Holds one named blur zone, made of an id and a polygon of points, which cannot change after
 * construction. The constructor copies the incoming point array, so later edits to the caller's
 * array do not reach the zone.
 */
using System;
using System.Windows;

namespace MotionBlur.Common
{
    /// <summary>
    /// Зона для размытия изображения
    /// </summary>
    [Serializable]
    [System.AlarusSerializable]
    public sealed class BlurZone
    {
        readonly Point[] _polygonPoints;
        readonly Guid _id;
        readonly string _name;

        public BlurZone(Guid id, Point[] polygonPoints, string name)
        {
            _id = id;
            _name = name;

            // polygonPoints must not be null; an empty array gives an empty polygon.
            var pointsLength = polygonPoints.Length;
            _polygonPoints = new Point[pointsLength];
            Array.Copy(polygonPoints, _polygonPoints, pointsLength);
        }

        /// <summary>
        /// Id
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }
        }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
        }
        /// <summary>
        /// Полигон, определяющий зону размытия
        /// </summary>
        public Point[] PolygonPoints
        {
            get
            {
                // Returns the stored copy itself, not a fresh array on each call.
                return _polygonPoints;
            }
        }
    }
}
