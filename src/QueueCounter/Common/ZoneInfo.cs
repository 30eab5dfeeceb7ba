/*
 * Get-only snapshot of one zone that is handed to visualization events: its Id, Name, polygon
 * points, current count and a RelRect rectangle. The polygon list is stored as the same instance
 * that was passed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace QueueCounter.Common
{
    [Serializable]
    [GardalorSerializable]
    public sealed class ZoneInfo
    {
        public Guid Id { get; }

        public string Name { get; }

        public IReadOnlyList<Point> PolygonPoints { get; }

        public int CurrentCount { get; }
        public Rect RelRect { get; }

        public ZoneInfo(Guid id, string name, IReadOnlyList<Point> polygonPoints, int currentCount, Rect relRect)
        {
            Id = id;
            Name = name;
            PolygonPoints = polygonPoints;
            CurrentCount = currentCount;
            RelRect = relRect;
        }
    }
}
