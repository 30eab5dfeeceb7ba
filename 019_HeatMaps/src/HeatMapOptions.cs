/*
 * Holds the settings for one heat-map picture: which extras to draw, the colour scheme and
 * renderer, a linear or logarithmic scale between MinValue and MaxValue, the cameras, the time
 * query and the image size. Each property is a plain get/set over its field, with no checks. The
 * copy constructor duplicates another instance, and CreateForCameras builds a default whole-day
 * set-up for a list of cameras over a date range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor.Plans;
using HeatMaps.Logic;

// ReSharper disable once CheckNamespace
public class HeatMapOptions: IGetCameraFieldOfViewPictureParameters
{
    private bool _showHeader;
    private bool _showLegend;
    private bool _showFrame;
    private bool _showTimeIntervals;
    private ImageGenerator _colorLegendType;
    private bool _isLogarithmicScale;
    private double _minValue;
    private double _maxValue;
    private List<Guid> _cameraIds;
    private ChannelTimeRange _query;
    private Size _imageSize;
    private HeatMapRenderer _colorLegend;

    /// <summary>
    /// Copies every setting from org, which must not be null. The camera list is copied into a new
    /// list, so adding or removing ids on one instance leaves the other unchanged; Query goes
    /// through ChannelTimeRange's own copy constructor, and ColorLegend is assigned as is.
    /// </summary>
    public HeatMapOptions(HeatMapOptions org)
    {
        IsShowHeader = org.IsShowHeader;
        IsShowLegend = org.IsShowLegend;
        IsShowFrame = org.IsShowFrame;
        ShowTimeIntervals = org.ShowTimeIntervals;
        ColorLegendType = org.ColorLegendType;
        IsLogarithmicScale = org.IsLogarithmicScale;
        MinValue = org.MinValue;
        MaxValue = org.MaxValue;
        // A null camera list stays null in the copy rather than becoming empty.
        if (org.CameraIds != null)
        {
            CameraIds = new List<Guid>(org.CameraIds);
        }
        ImageSize = new Size(org.ImageSize.Width, org.ImageSize.Height);
        Query = new ChannelTimeRange(org.Query);
        ColorLegend = org.ColorLegend;
    }

    public HeatMapOptions()
    {
    }

    public bool IsShowHeader
    {
        get { return _showHeader; }
        set { _showHeader = value; }
    }

    public bool IsShowLegend
    {
        get { return _showLegend; }
        set { _showLegend = value; }
    }

    public bool IsShowFrame
    {
        get { return _showFrame; }
        set { _showFrame = value; }
    }

    public bool ShowTimeIntervals
    {
        get { return _showTimeIntervals; }
        set { _showTimeIntervals = value; }
    }

    public ImageGenerator ColorLegendType
    {
        get { return _colorLegendType; }
        set { _colorLegendType = value; }
    }

    public bool IsLogarithmicScale
    {
        get { return _isLogarithmicScale; }
        set { _isLogarithmicScale = value; }
    }

    public double MinValue
    {
        get { return _minValue; }
        set { _minValue = value; }
    }

    public double MaxValue
    {
        get { return _maxValue; }
        set { _maxValue = value; }
    }

    public List<Guid> CameraIds
    {
        get { return _cameraIds; }
        set { _cameraIds = value; }
    }

    public ChannelTimeRange Query
    {
        get { return _query; }
        set { _query = value; }
    }
    
    public Size ImageSize
    {
        get { return _imageSize; }
        set { _imageSize = value; }
    }

    public HeatMapRenderer ColorLegend
    {
        get { return _colorLegend; }
        set { _colorLegend = value; }
    }

    /// <summary>
    /// The options and the query both refer to the same cids list, so later changes to it show in
    /// both. Settings not set here keep their defaults: no frame, no time intervals, linear scale,
    /// MinValue and MaxValue of 0.
    /// </summary>
    public static HeatMapOptions CreateForCameras(List<Guid> cids, DateTime start, DateTime end)
    {
        // The query's single CameraId is the first entry of cids, or Guid.Empty when cids is null
        // or empty; hours 0 to 24 cover the whole day.
        var p = new ChannelTimeRange
        {
            CameraId = cids != null && cids.Count > 0 ? cids[0] : Guid.Empty,
            PeriodStart = start,
            PeriodEnd = end,
            HourStart = 0,
            HourEnd = 24,
            DayType = null,
            SelectedCameras = cids
        };

        // The colour scheme appears twice, as the renderer's first argument and as
        // ColorLegendType, so both name BlueGreenYellowRed.
        return new HeatMapOptions 
        {
            CameraIds = cids,
            ColorLegend = new HeatMapRenderer(ImageGenerator.BlueGreenYellowRed, false, 0d),
            ColorLegendType = ImageGenerator.BlueGreenYellowRed,
            IsShowHeader = false,
            IsShowLegend = false,
            Query = p,
            ImageSize = new Size{Width = 800, Height = 600}
        };
    }
}
