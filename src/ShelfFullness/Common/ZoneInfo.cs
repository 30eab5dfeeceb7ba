/*
 * Serializable snapshot of one zone's state: id, name, polygon points, current fullness, a full
 * flag and relRect. The constructor keeps the point list as given, so later changes made through
 * another reference to that list show here. Fullness and IsFull are passed in separately, and
 * nothing here derives one from the other.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Gardalor;

namespace ShelfFullness.Common
{
    [Serializable, GardalorSerializable]
    public sealed class ZoneInfo
    {
        private readonly int _currentFullness;
        private readonly Guid _id;
        private readonly bool _isFull;
        private readonly string _name;
        private readonly IReadOnlyList<Point> _polygonPoints;
        private readonly Rect _relRect;

        public ZoneInfo(Guid id, string name, IReadOnlyList<Point> polygonPoints, int currentFullness, bool isFull, Rect relRect)
        {
            _id = id;
            _name = name;
            _polygonPoints = polygonPoints;
            _currentFullness = currentFullness;
            _isFull = isFull;
            _relRect = relRect;
        }

        public Guid Id => _id;

        public string Name => _name;

        public IReadOnlyList<Point> PolygonPoints => _polygonPoints;

        public Rect RelRect => _relRect;

        public int CurrentFullness => _currentFullness;

        public bool IsFull => _isFull;
    }
}
