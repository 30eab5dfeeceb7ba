using System;
using System.Collections.Generic;
using System.Windows;

namespace GUISDK
{
    /// <summary>A named zone drawn as a polygon over the channel's picture (points 0..1 of the frame).</summary>
    [Serializable]
    [GardalorSerializable]
    public class ZonePolygon
    {
        public ZonePolygon(string name)
        {
            Name = name;
            Points = new List<Point>();
        }

        /// <summary>The zone's id (the settings' zone of that id; a new zone's is new).</summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public List<Point> Points { get; set; }
    }
}
