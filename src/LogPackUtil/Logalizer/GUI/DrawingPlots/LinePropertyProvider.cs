/*
 * Hands out line styles and colors in round-robin order, each from its own list with its own
 * counter, so the style and color pairs from successive calls repeat only after twelve lines
 * (three styles by four colors).
 */
using System.Collections.Generic;
using OxyPlot;

namespace LogPackUtil.Logalizer.GUI.DrawingPlots
{
    /// <summary>
    /// Provides line style and color for different plots.
    /// </summary>
    internal class LinePropertyProvider
    {
        #region Parameters

        private readonly List<LineStyle> _styles = new List<LineStyle>
        {
            LineStyle.Solid,
            LineStyle.Dash,
            LineStyle.Dot,
        };

        private readonly List<OxyColor> _colors = new List<OxyColor>
        {
            OxyColors.DarkOrange,
            OxyColors.ForestGreen,
            OxyColors.MediumBlue,
            OxyColors.RosyBrown
        };

        private int _lineIter;
        private int _colorIter;

        #endregion Parameters

        public LineStyle GetNextLineStyle()
        {
            // Gives the same index as _lineIter % _styles.Count; for example, the fifth call has
            // _lineIter 4, so index 1 yields Dash.
            int iterationForList = _lineIter >= _styles.Count ? _lineIter % _styles.Count : _lineIter;
            _lineIter++;
            return _styles[iterationForList];
        }

        public OxyColor GetNextLineColor()
        {
            int iterationForList = _colorIter >= _colors.Count ? _colorIter % _colors.Count : _colorIter;
            _colorIter++;
            return _colors[iterationForList];
        }
    }
}
