using System.Collections.Generic;
using System.Linq;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
    /// <summary>
    /// Container for the plot being drawn
    /// </summary>
    internal class Plot
    {
        public string Description;

        private readonly List<PlotPart> _parts = new List<PlotPart>();

        public Plot(string description)
        {
            Description = description;
        }

        /// <summary>
        /// With no parts each bound reports 0 instead of throwing.
        /// </summary>
        public double MinX => _parts.Count == 0 ? 0 : _parts.Min(part => part.GetMinX());

        public double MaxX => _parts.Count == 0 ? 0 : _parts.Max(part => part.GetMaxX());

        public double MaxY => _parts.Count == 0 ? 0 : _parts.Max(part => part.GetMaxY());

        /// <summary>
        /// This method is used separate the whole plot into parts, for example, when the
        /// server is reboot.
        /// </summary>
        /// <param name="point"></param>
        public void Add(PlotPart point)
        {
            _parts.Add(point);
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<PlotPart> GetParts()
        {
            return _parts;
        }
    }
}
