using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>A zone of the settings (046's, 028's editors): its id, name and points; the REST settings' JSON
        /// (045 `PluginSettingsConverter`) reads a contour back through it.</summary>
        [Newtonsoft.Json.JsonConstructor]
        public ZonePolygon(Guid id, string name, IEnumerable<Point> points)
        {
            Id = id;
            Name = name;
            Points = points.ToList();
        }

        /// <summary>The zone's id (the settings' zone of that id; a new zone's is new).</summary>
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public List<Point> Points { get; set; }
    }
}
