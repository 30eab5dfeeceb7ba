/*
 * Carries the settings for one ApplyOptions pass: visibility and change flags, legend scale,
 * camera ids, search criteria, output size, legend factory and the two readers. The change flags
 * tell HeatMapImageCache which reused layers to reconfigure. A caller that changes the query or
 * the legend must therefore also set the matching flag. Create supplies defaults for a camera
 * list, and the copy constructor duplicates an existing instance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Gardalor.Archiving;
using Gardalor.Plans;
using HeatMaps.Logic;

public class ImageRenderParameters : IGetCameraFieldOfViewPictureParameters
    {
    private bool _isShowHeader;
    private bool _isShowLegend;
    private bool _isLegendChanged;
    private bool _isDataChanged;
    ImageGenerator _colorLegendType;
    private bool _isLogarithmicScale;
    private double _scaleMinimum;
    private double _scaleMaximum;
    private List<Guid> _cameraIdList;
    private HeatMapSearchCriteria _query;
    private Size _imageSize;
    private HeatMapBitmapFactory _legend;
    private IArchiveEventsReader _archiveEventsReader;

    /// <summary>
    /// Ids gets a new list and Query a new HeatMapSearchCriteria built from the source's. Legend
    /// and the readers are the same instances, so Configure or SetGamma on the copy's legend also
    /// affects the source. ds must not be null.
    /// </summary>
    public ImageRenderParameters(ImageRenderParameters ds)
        {
        IsShowHeader = ds.IsShowHeader;
        IsShowLegend = ds.IsShowLegend;
        IsLegendChanged = ds.IsLegendChanged;
        IsDataChanged = ds.IsDataChanged;
        ColorLegendType = ds.ColorLegendType;
        IsLogarithmicScale = ds.IsLogarithmicScale;
        ScaleMinimum = ds.ScaleMinimum;
        ScaleMaximum = ds.ScaleMaximum;
        if (ds.Ids != null)
            Ids = new List<Guid>(ds.Ids);
        ImageSize = new Size(ds.ImageSize.Width, ds.ImageSize.Height);
        Query = new HeatMapSearchCriteria(ds.Query);
        Legend = ds.Legend;
        ArchiveEventsReader = ds.ArchiveEventsReader;
        PluginsConfigReader = ds.PluginsConfigReader;
        }
    public ImageRenderParameters()
        {
        }
    public bool IsShowHeader
        {
        get
            {
            return _isShowHeader;
            }
        set
            {
            _isShowHeader = value;
            }
        }

    public bool IsShowLegend
        {
        get
            {
            return _isShowLegend;
            }
        set
            {
            _isShowLegend = value;
            }
        }

    /// <summary>
    /// When set, the cache calls Configure on the legend factory and pushes the factory to reused
    /// heat-map and legend layers.
    /// </summary>
    public bool IsLegendChanged
        {
        get
            {
            return _isLegendChanged;
            }
        set
            {
            _isLegendChanged = value;
            }
        }

    /// <summary>
    /// When set, reused background, heat-map and header layers receive the current query, and the
    /// heat-map layer also receives the new activity source.
    /// </summary>
    public bool IsDataChanged
        {
        get
            {
            return _isDataChanged;
            }
        set
            {
            _isDataChanged = value;
            }
        }

    public ImageGenerator ColorLegendType
        {
        get
            {
            return _colorLegendType;
            }
        set
            {
            _colorLegendType = value;
            }
        }

    public bool IsLogarithmicScale
        {
        get
            {
            return _isLogarithmicScale;
            }
        set
            {
            _isLogarithmicScale = value;
            }
        }

    /// <summary>
    /// Read only on logarithmic passes, where it is passed to the legend's SetGamma.
    /// </summary>
    public double ScaleMinimum
        {
        get
            {
            return _scaleMinimum;
            }
        set
            {
            _scaleMinimum = value;
            }
        }

    /// <summary>
    /// Passed to the legend's Configure, which the cache calls only when IsLegendChanged is set.
    /// </summary>
    public double ScaleMaximum
        {
        get
            {
            return _scaleMaximum;
            }
        set
            {
            _scaleMaximum = value;
            }
        }

    /// <summary>
    /// ApplyOptions renders cameras in this order. A null list makes it throw, and a duplicate id
    /// makes it throw ArgumentException.
    /// </summary>
    public List<Guid> Ids
        {
        get
            {
            return _cameraIdList;
            }
        set
            {
            _cameraIdList = value;
            }
        }

    public HeatMapSearchCriteria Query
        {
        get
            {
            return _query;
            }
        set
            {
            _query = value;
            }
        }

    public Size ImageSize
        {
        get
            {
            return _imageSize;
            }
        set
            {
            _imageSize = value;
            }
        }

    public HeatMapBitmapFactory Legend
        {
        get
            {
            return _legend;
            }
        set
            {
            _legend = value;
            }
        }

    public IArchiveEventsReader ArchiveEventsReader
        {
        get
            {
            return _archiveEventsReader;
            }
        set
            {
            _archiveEventsReader = value;
            }
        }
    private Gardalor.IPluginsConfigReader _pluginsConfigReader;
    public Gardalor.IPluginsConfigReader PluginsConfigReader
        {
        get
            {
            return _pluginsConfigReader;
            }
        set
            {
            _pluginsConfigReader = value;
            }
        }

    /// <summary>
    /// ChannelId starts at the first camera, or Guid.Empty for a null or empty list. ChannelIds is
    /// the same list instance as Ids, so a change to one shows in the other.
    /// </summary>
    public static ImageRenderParameters Create(Gardalor.Archiving.IArchiveEventsReader ae, Gardalor.IPluginsConfigReader configReader, List<Guid> cameraIds, DateTime startTime, DateTime endTime)
        {
        var cd = new HeatMapSearchCriteria() 
            {
            ChannelId = (cameraIds != null && cameraIds.Count > 0) ? cameraIds[0] : Guid.Empty,
            FromTime = startTime,
            ToTime = endTime,
            StartHour = 0,
            EndHour = 24,
            DaysOfWeek = null,
            ChannelIds = cameraIds
            };
                
        // IsLegendChanged, IsDataChanged and IsLogarithmicScale stay false. Unless a caller sets
        // IsLegendChanged, the cache never calls Configure, so the legend keeps its constructor
        // values, which match ColorLegendType and the default scale fields.
        return new ImageRenderParameters()
            {
            Ids = cameraIds,
            Legend = new HeatMapBitmapFactory(ImageGenerator.BlueGreenYellowRed, false, 0),
            ColorLegendType = ImageGenerator.BlueGreenYellowRed,
            IsShowHeader = false,
            IsShowLegend = false,
            Query = cd,
            ImageSize = new Size()
                {
                Width = 800,
                Height = 600
                },
            ArchiveEventsReader = ae,
            PluginsConfigReader = configReader
            };
        }
    }
