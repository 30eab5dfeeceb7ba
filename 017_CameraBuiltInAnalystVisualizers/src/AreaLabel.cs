/*
 * Holds one counting area's polygon points and number, and builds the caption text and outline pen
 * used to draw it. FormattedText and OutlinePen stay null until UpdateLabel runs, and each call
 * replaces both, so callers should read them only after an update. Points returns the same list
 * passed to the constructor, not a copy.
 */
using System;
using System.Collections.Generic;
using PointF = System.Drawing.PointF;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.AreaPeopleCounting;
using GUISDK.Helpers;

internal class AreaLabel
{
    private readonly int _areaNumber;
    private readonly int _fontSize;
    private readonly List<PointF> _points;
    private Pen _outlinePen;
    private FormattedText _formattedText;
    public AreaLabel(int areaNumber, List<PointF> points, int fontSize)
    {
        _areaNumber = areaNumber;
        _fontSize = fontSize;
        _points = points;
    }
    public List<PointF> Points => _points;
    public Pen OutlinePen
    {
        get => _outlinePen;
        private set => _outlinePen = value;
    }

    public FormattedText FormattedText
    {
        get => _formattedText;
        private set => _formattedText = value;
    }

    /// <summary>
    /// Text and the 2-unit outline use the same brush: red when highlighted, otherwise blue. The
    /// caption has two lines. For area 3 with 5 people, it shows the translated area caption
    /// followed by 3, then the translated count caption followed by 5.
    /// </summary>
    public void UpdateLabel(int peopleCount, bool isHighlighted)
    {
        var brush = isHighlighted ? Brushes.Red : Brushes.Blue;

        var areaCaption = Localizer.Translate("Plugins.Cameras.Analysts.Visualizers.Area");
        var peopleCountCaption = Localizer.Translate("Plugins.Cameras.Analysts.Visualizers.AreaPeopleCountingPeopleCount");

        FormattedText = new FormattedText($"{areaCaption} {_areaNumber}{Environment.NewLine}{peopleCountCaption} {peopleCount}", CultureInfo.InvariantCulture, FlowDirection.LeftToRight, new Typeface("Verdana"), _fontSize, brush);
        OutlinePen = new Pen(brush, 2.0);
    }
}
