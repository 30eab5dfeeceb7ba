/*
 * Holds one unbroken run of data points and reports its extent; the LINQ Min and Max queries throw
 * on an empty part, so points must be added before any of them is called.
 */
using System.Collections.Generic;
using System.Linq;
using OxyPlot;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
    internal class PlotPart
    {
        private readonly List<DataPoint> _points = new List<DataPoint>();

        public void AddRange(List<DataPoint> points)
        {
            _points.AddRange(points);
        }

        public double GetMinX()
        {
            return _points.Min(point => point.X);
        }

        public double GetMaxX()
        {
            return _points.Max(point => point.X);
        }

        public double GetMaxY()
        {
            return _points.Max(point => point.Y);
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by the caller alter this part.
        /// </summary>
        public List<DataPoint> ToList()
        {
            return _points;
        }
    }
}
