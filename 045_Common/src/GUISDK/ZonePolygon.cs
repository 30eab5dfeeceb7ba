using System;
using System.Windows;

namespace GUISDK
{
    /// <summary>A named zone drawn as a polygon over the channel's picture (points 0..1 of the frame).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ZonePolygon
    {
        public ZonePolygon(string name)
            : this(name, new Point[0])
        {
        }

        public ZonePolygon(string name, Point[] points)
            : this(Guid.NewGuid(), name, points)
        {
        }

        public ZonePolygon(Guid id, string name, Point[] points)
        {
            Id = id;
            Name = name;
            Points = points;
        }

        public Guid Id { get; private set; }

        public string Name { get; set; }

        public Point[] Points { get; set; }
    }
}
