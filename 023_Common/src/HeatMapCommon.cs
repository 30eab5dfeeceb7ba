/*
 * Builds heat map images on top of a floor plan, and holds the settings and event filter that
 * drive them. HeatMapRenderer loads the plan image from the config service, or from a local file
 * if that fails. It then warps each channel's heat map bitmap into that camera's field of view on
 * the plan, averages the warped bitmaps pixel by pixel and draws the result over the plan.
 * HeatMapLegend is a layer that asks the renderer for a fixed-size legend, places it in the
 * bottom-right corner, and flags a redraw when its query or renderer changes. HeatMapSettings
 * carries display options, camera ids, the EventQuery and service references, and EventQuery turns
 * its filter into raw archive query options.
 */
using Gardalor;
using Gardalor.Archiving;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using HeatMaps.Common;


/// <summary>
/// A layer that shows the renderer's legend in a fixed 150x70 box anchored to the bottom-right
/// corner of the layer image.
/// </summary>
public class HeatMapLegend : HeatMapLayer
{
    #region Поля

    private EventQuery query;
    private IHeatMapRenderer renderer;
    /// <summary>
    /// The fixed legend size, used both to place the box in Bounds and as the size requested from
    /// the renderer, so the legend bitmap fills the box exactly.
    /// </summary>
    private Size m_geometry_size;

    #endregion


    #region Публичные методы

    /// <summary>
    /// The constructor does no null checks; the renderer is first used when Render runs.
    /// </summary>
    public HeatMapLegend(HeatMapLayer la, EventQuery ar, IHeatMapRenderer ap)
    {
        previousLayer = la;
        query = ar;
        renderer = ap;

        m_geometry_size = new Size(150, 70);
    }

    /// <sumary>
    /// Устанавливает внутренный параметр query
    /// если его значение отлтчается от входящего параметра
    /// (происходит при внесении изменений в UI)
    /// </sumary>
    /// <param name="param"></param>
    public void SetQuery(EventQuery param)
    {
        // Null is ignored, and the check compares references: a new EventQuery instance with the
        // same values still triggers a redraw, while passing the current instance again does not.
        if (param != null && param != query)
        {
            query = param;
            needsRedraw = true;
        }
    }

    /// <sumary>
    /// Устанавливает внутренный параметр renderer
    /// (происходит при внесении изменений в UI)
    /// </sumary>
    /// <param name="param"></param>
    public void SetImageBuilder(IHeatMapRenderer param)
    {
        // Unlike SetQuery, there is no null or equality check, so every call marks the layer for
        // redraw.
        renderer = param;
        needsRedraw = true;
    }

    #endregion


    #region Реализация абстрактных методов

    protected override Rectangle Bounds
    {
        get
        {
            // Example: with an 800x600 ImageSize the legend rectangle is (650, 530, 150, 70); an
            // image smaller than 150x70 gives negative coordinates.
            return new Rectangle(ImageSize.Width - m_geometry_size.Width, ImageSize.Height - m_geometry_size.Height,
                m_geometry_size.Width, m_geometry_size.Height);
        }
    }

    protected override void Render()
    {
        // The legend is requested at exactly the box size with scale 1.0, so no stretching is
        // needed when it is drawn into Bounds.
        image = renderer.RenderLegend(m_geometry_size, 1.0);
        needsRedraw = true;
    }

    #endregion
}


public static class HeatMapRenderer
{
    /// <summary>
    /// Alpha given to every covered pixel of the merged overlay: 102 out of 255 is 40% opacity,
    /// whatever the alpha of the source pixels.
    /// </summary>
    private const Byte ImagesAlpha = 102;

    /// <summary>
    /// Returns null when the plan is null, when its image cannot be loaded, or when merging fails.
    /// Merging fails when no heat map could be placed or when any warped heat map is larger than
    /// the plan. On success the caller owns the returned plan bitmap with the overlay already drawn
    /// on it.
    /// </summary>
    public static Bitmap RenderHeatMap(IPlanDescription plan,
        Dictionary<Guid, Bitmap> images)
    {
        if (plan == null)
        {
            return null;
        }

        Bitmap image = LoadPlanImage(plan);

        if (image == null)
        {
            Logger.Error("Не удалось загрузить изображение плана для размещения тепловой карты");
            return null;
        }

        List<Bitmap> heatmaps = new List<Bitmap>();
        foreach (KeyValuePair<Guid, Bitmap> image_info in images)
        {
            // Channels that have no camera on the plan, or a camera without a field of view, give
            // null and are left out without logging.
            Bitmap heatmap = CreateCameraHeatMap(plan, image, image_info.Key, image_info.Value);
            if (heatmap != null)
                heatmaps.Add(heatmap);
        }

        // MergeHeatMaps returns the plan bitmap it was given or null; when it returns null the
        // plan image is released here.
        Bitmap merged = MergeHeatMaps(image, heatmaps);
        if (merged == null)
            image.Dispose();
        image = merged;

        // The warped bitmaps are needed only for the merge and are released before returning.
        DisposeBitmaps(heatmaps);

        return image;
    }

    /// <summary>
    /// A null list is accepted and does nothing.
    /// </summary>
    public static void DisposeBitmaps(List<Bitmap> list)
    {
        if (list != null)
            foreach (Bitmap bitmap in list)
                bitmap.Dispose();
    }

    #region Private Members

    /// <summary>
    /// Draws the averaged overlay onto planImage in place and returns that same instance. It
    /// returns null when there is nothing to merge or when any heat map exceeds the plan in either
    /// dimension; RenderHeatMap relies on this to decide whether to dispose the plan.
    /// </summary>
    private static Bitmap MergeHeatMaps(Bitmap planImage, List<Bitmap> bitmap)
    {
        if (planImage == null || bitmap == null || bitmap.Count == 0)
        {
            return null;
        }

        Int32 maxWidth = 0;
        Int32 maxHeight = 0;

        // The merge canvas is as wide as the widest heat map and as tall as the tallest, anchored
        // at the plan's top-left corner.
        foreach (Bitmap image in bitmap)
        {
            Int32 width = image.Size.Width;
            Int32 height = image.Size.Height;

            if (width > maxWidth)
            {
                maxWidth = width;
            }
            if (height > maxHeight)
            {
                maxHeight = height;
            }
        }

        // Example: with a 1000x800 plan and one 1200x500 heat map, the width check fails and the
        // whole merge is abandoned.
        if (maxWidth > planImage.Size.Width || maxHeight > planImage.Size.Height)
        {
            return null;
        }

        Bitmap resultBitmap = new Bitmap(maxWidth, maxHeight);

        // GetPixel and SetPixel are called per pixel, so the cost grows with canvas area times the
        // number of heat maps.
        for (Int32 j = 0; j < maxHeight; j++)
        {
            for (Int32 i = 0; i < maxWidth; i++)
            {
                List<Color> pixels = new List<Color>();
                foreach (Bitmap image in bitmap)
                {
                    // Smaller heat maps contribute only over the area they cover, which starts at
                    // (0,0).
                    if (i < image.Size.Width)
                    {
                        if (j < image.Size.Height)
                        {
                            Color pixel = image.GetPixel(i, j);
                            // Pixels with alpha 10 or less count as empty and do not dilute the
                            // average.
                            if (pixel.A > 10) // 0 - полная прозрачность
                                pixels.Add(pixel);
                        }
                    }
                }

                Int32 total_r = 0;
                Int32 total_g = 0;
                Int32 total_b = 0;
                Int32 resultAlpha = 0;

                Int32 count = pixels.Count;
                foreach (Color point in pixels)
                {
                    total_r += point.R;
                    total_g += point.G;
                    total_b += point.B;
                }

                // Example: covering pixels (200,0,0) and (0,0,100) average to (100,0,50) with
                // alpha 102; a position no heat map covers stays fully transparent black.
                if (count > 0)
                {
                    total_r /= count;
                    total_g /= count;
                    total_b /= count;
                    resultAlpha = ImagesAlpha;
                }

                Color resultColor = Color.FromArgb(resultAlpha, total_r, total_g, total_b);

                resultBitmap.SetPixel(i, j, resultColor);
            }
        }

        Rectangle sourceR = new Rectangle(0, 0, resultBitmap.Size.Width, resultBitmap.Size.Height);
        // The overlay is drawn at its own size at the plan's top-left, and its 40% alpha lets the
        // plan show through.
        using (Graphics graph = Graphics.FromImage(planImage))
            graph.DrawImage(resultBitmap, sourceR);
        resultBitmap.Dispose();
        return planImage;
    }

    /// <summary>
    /// Looks up the camera for a channel in the plan's source configuration and warps the heat map
    /// into that camera's field of view. GetSource must return a Gardalor.Config.Plan, or the cast
    /// throws InvalidCastException.
    /// </summary>
    private static Bitmap CreateCameraHeatMap(
        IPlanDescription l,
        Bitmap colorMask,
        Guid channel_id,
        Bitmap heatmap)
    {
        Guid my_ = channel_id;

        if (l == null)
        {
            return null;
        }

        var cameras = ((Gardalor.Config.Plan)l.GetSource()).cameras;
        if (cameras == null)
        {
            return null;
        }

        // If several cameras share the channel id, the first one in the list is used.
        Gardalor.Config.PlansCamera camera =
            cameras.Find(item => item.channel_id == my_);
        
        if (camera == null)
        {
            return null;
        }

        Gardalor.Config.CameraFieldOfView fieldOfView = camera.CameraFieldOfView;
        if (fieldOfView == null)
        {
            return null;
        }

        Bitmap result = WarpToFieldOfView(
            colorMask,
            heatmap,
            fieldOfView.TopLeftPoint,
            fieldOfView.TopRightPoint,
            fieldOfView.BottomRightPoint,
            fieldOfView.BottomLeftPoint);

        return result;
    }



    /// <summary>
    /// The WPF corner points are doubles and are cast to integers, which truncates toward zero:
    /// 10.9 becomes 10 and -0.5 becomes 0.
    /// </summary>
    private static Bitmap WarpToFieldOfView(
        Bitmap colorMask,
        Bitmap heatmap,
        System.Windows.Point topLeftPoint,
        System.Windows.Point topRightPoint,
        System.Windows.Point bottomRightPoint,
        System.Windows.Point bottomLeftPoint)
    {
        if (colorMask == null || heatmap == null)
        {
            return null;
        }

        System.Drawing.Point topLeftPoint_ = new System.Drawing.Point((Int32)topLeftPoint.X, (Int32)topLeftPoint.Y);
        System.Drawing.Point topRightPoint_ = new System.Drawing.Point((Int32)topRightPoint.X, (Int32)topRightPoint.Y);
        System.Drawing.Point bottomRightPoint_ = new System.Drawing.Point((Int32)bottomRightPoint.X, (Int32)bottomRightPoint.Y);
        System.Drawing.Point bottomLeftPoint_ = new System.Drawing.Point((Int32)bottomLeftPoint.X, (Int32)bottomLeftPoint.Y);

        // Warp takes the corners in the order top-left, top-right, bottom-left, bottom-right,
        // which is not the clockwise order of this method's parameters.
        return PerspectiveWarper.Warp(heatmap,
            topLeftPoint_, topRightPoint_, bottomLeftPoint_, bottomRightPoint_);
    }

    /// <sumary>
    /// Поучает образ плана. В случае ошибки из основной базы, подтавялет локальный.
    /// </sumary>
    /// <param name="planDescription"></param>
    /// <returns>null в случае ошибки</returns>
    private static Bitmap LoadPlanImage(IPlanDescription planDescription)
    {
        if (planDescription == null)
        {
            return null;
        }

        Byte[] data = null;
        // Any exception from the service is logged and swallowed so the local file can be tried
        // instead.
        try
        {
            IPluginHostFabric hostFabric = PluginContext.Host.CreatePluginHostFabric();
            data = hostFabric.CreatePluginConfigDataService().GetPlan(planDescription.ImageId);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Тепловые карты. Не удалось считать план с сервера.");
        }

        if (data != null)
        {
            // A non-null array that is not a valid image makes the Bitmap constructor throw
            // outside the try block. The stream is left open because GDI+ needs it for the
            // bitmap's lifetime.
            return new Bitmap(new MemoryStream(data));
        }

        // если с сервера не получили, то берем локальную версию, если она есть
        String path = planDescription.GetFullPathToImage();
        if (File.Exists(path))
        {
            // GDI+ keeps the file locked until the returned bitmap is disposed.
            return new Bitmap(path);
        }

        return null;
    }

    #endregion


    /// <summary>
    /// Returns the plan's camera channel ids that also appear in channelIds, in plan order. It
    /// returns null, not an empty list, when channelIds is null or empty. A null plan or a null
    /// camera list throws.
    /// </summary>
    public static List<Guid> SelectCameraChannels(IPlanDescription plan, List<Guid> channelIds)
    {
        if (channelIds == null || channelIds.Count == 0)
        {
            return null;
        }

        return ((Gardalor.Config.Plan)plan.GetSource()).cameras.Select(item => item.channel_id).ToList().Where(channelIds.Contains).ToList();
    }
}


public class HeatMapSettings : WidgetSettings
{
    #region Защищенные переменные

    private Boolean isShowHeader;
    private Boolean isShowLegend;
    private Boolean showScaleLabels;
    private Boolean showValues;
    private ImageColorScheme colorScheme;
    private OpacityTypes opacity;
    private Scale scaleType;
    private Double minValue;
    private Double maxValue;
    private List<Guid> cameraIds;
    private EventQuery query;
    private Size imageSize;
    private HeatMapColorizer colorRange;
    private IArchiveEventsReader archiveEventsReader;
    private IPluginsConfigReader pluginsConfigReader;
    private NormMode normalizationMode;

    #endregion

    /// <summary>
    /// Copies CameraIds and Query into new objects, while ColorRange and both service readers stay
    /// shared with the source. A null source, or a source with a null Query, throws
    /// NullReferenceException.
    /// </summary>
    public HeatMapSettings(HeatMapSettings source)
    {
        IsShowHeader = source.IsShowHeader;
        IsShowLegend = source.IsShowLegend;
        ShowScaleLabels = source.ShowScaleLabels;
        ShowValues = source.ShowValues;
        ColorScheme = source.ColorScheme;
        Opacity = source.Opacity;
        ScaleType = source.ScaleType;
        MinValue = source.MinValue;
        MaxValue = source.MaxValue;
        // A null camera list in the source stays null in the copy.
        if (source.CameraIds != null)
        {
            CameraIds = new List<Guid>(source.CameraIds);
        }
        ImageSize = new Size(source.ImageSize.Width,
            source.ImageSize.Height);
        Query = new EventQuery(source.Query);
        ColorRange = source.ColorRange;
        ArchiveEventsReader = source.ArchiveEventsReader;
        PluginsConfigReader = source.PluginsConfigReader;
        NormalizationMode = source.NormalizationMode;
    }

    public HeatMapSettings()
    {
    }

    #region Публичные свойства

    public Boolean IsShowHeader
    {
        get { return isShowHeader; }
        set { isShowHeader = value; }
    }


    public Boolean IsShowLegend
    {
        get { return isShowLegend; }
        set { isShowLegend = value; }
    }

    public Boolean ShowScaleLabels
    {
        get { return showScaleLabels; }
        set { showScaleLabels = value; }
    }

    public Boolean ShowValues
    {
        get { return showValues; }
        set { showValues = value; }
    }

    /// <sumary>
    /// Цветовая схема
    /// </sumary>
    public ImageColorScheme ColorScheme
    {
        get { return colorScheme; }
        set { colorScheme = value; }
    }

    /// <sumary>
    /// Прозрачность
    /// </sumary>
    public OpacityTypes Opacity
    {
        get { return opacity; }
        set { opacity = value; }
    }

    /// <sumary>
    /// Вид шкалы
    /// </sumary>
    public Scale ScaleType
    {
        get { return scaleType; }
        set { scaleType = value; }
    }

    /// <sumary>
    /// Минимум
    /// </sumary>
    public Double MinValue
    {
        get { return minValue; }
        set { minValue = value; }
    }

    /// <sumary>
    /// Максимум
    /// </sumary>
    public Double MaxValue
    {
        get { return maxValue; }
        set { maxValue = value; }
    }

    public List<Guid> CameraIds
    {
        get { return cameraIds; }
        set { cameraIds = value; }
    }

    /// <sumary>
    /// Фильтр. используется только в расчете. 
    /// На форме будет доступен после завершения расчета.
    /// </sumary>
    public EventQuery Query
    {
        get { return query; }
        set { query = value; }
    }

    /// <sumary>
    /// Размер формы
    /// </sumary>
    public Size ImageSize
    {
        get { return imageSize; }
        set { imageSize = value; }
    }

    /// <sumary>
    /// Полученные данные расчета 
    /// </sumary>
    public HeatMapColorizer ColorRange
    {
        get { return colorRange; }
        set { colorRange = value; }
    }

    /// <sumary>
    /// Сервис архива 
    /// </sumary>
    public IArchiveEventsReader ArchiveEventsReader
    {
        get { return archiveEventsReader; }
        set { archiveEventsReader = value; }
    }

    /// <sumary>
    /// Сервис настроек 
    /// </sumary>
    public IPluginsConfigReader PluginsConfigReader
    {
        get { return pluginsConfigReader; }
        set { pluginsConfigReader = value; }
    }

    /// <sumary>
    /// Фильтр. Режим расчета координат события.
    /// </sumary>
    public NormMode NormalizationMode
    {
        get { return normalizationMode; }
        set { normalizationMode = value; }
    }

    #endregion


    /// <summary>
    /// Builds default settings for a time range: the first camera id becomes the query's CameraId,
    /// or Guid.Empty when the list is null or empty. The same list instance is stored in both the
    /// query and the settings, so changing one changes the other. MinValue, MaxValue and the
    /// display flags not set here keep their default values of zero or false.
    /// </summary>
    public static HeatMapSettings CreateForPeriod(IArchiveEventsReader archiveEventsReader,
        IPluginsConfigReader pluginsConfigReader,
        List<Guid> list,
        DateTime startTime,
        DateTime endTime)
    {
        EventQuery query = new EventQuery
                                  {
                                      CameraId = list != null && list.Count > 0 ? list[0] : Guid.Empty,
                                      StartTime = startTime,
                                      EndTime = endTime,
                                      Offset = 0,
                                      PageSize = 24,
                                      MinSeverity = 0,
                                      TimeoutSeconds = 60,
                                      Filters = null,
                                      CameraIds = list
                                  };

        // ColorRange is built from the same scheme and opacity assigned to ColorScheme and
        // Opacity, so the colorizer and the displayed options agree.
        return new HeatMapSettings
                   {
                       CameraIds = list,
                       ColorRange = new HeatMapColorizer(ImageColorScheme.BlueGreenYellowRed,
                            Scale.Linear,
                            OpacityMapping.GetOpacity(OpacityTypes.Medium), 0.0),
                       ColorScheme = ImageColorScheme.BlueGreenYellowRed,
                       Opacity = OpacityTypes.Medium,
                       IsShowHeader = false,
                       IsShowLegend = false,
                       Query = query,
                       ImageSize = new Size() { Width = 800, Height = 600 },
                       ArchiveEventsReader = archiveEventsReader,
                       PluginsConfigReader = pluginsConfigReader,
                       NormalizationMode = NormMode.Coord
                   };
    }

}


/// <sumary>Дипазон фильтра исследования тепловых карт</sumary>
public class EventQuery
{
    #region Поля

    public Guid CameraId;
    public DateTime StartTime;
    public DateTime EndTime;
    public Int32 Offset;
    public Int32 PageSize;
    public Int32 MinSeverity;
    public Int32 TimeoutSeconds;
    public List<Object> Filters;
    public List<Guid> CameraIds;

    #endregion

    /// <summary>
    /// The lists are copied into new lists, but the filter objects inside them are shared with the
    /// source. A null param throws.
    /// </summary>
    public EventQuery(EventQuery param)
    {
        CameraId = new Guid();
        CameraId = param.CameraId;
        StartTime = new DateTime();
        StartTime = param.StartTime;
        EndTime = new DateTime();
        EndTime = param.EndTime;
        Offset = param.Offset;
        PageSize = param.PageSize;
        MinSeverity = param.MinSeverity;
        TimeoutSeconds = param.TimeoutSeconds;
        if (param.Filters != null)
        {
            Filters = new List<Object>(param.Filters);
        }
        if (param.CameraIds != null)
        {
            CameraIds = new List<Guid>(param.CameraIds);
        }
    }

    public EventQuery()
    {
    }

    /// <summary>
    /// The options get an inclusive range on field 3 running from Offset to PageSize, not from
    /// Offset to Offset plus PageSize. For example, Offset 10 and PageSize 24 select values 10
    /// through 24. StartTime, EndTime and the camera fields are not put into these options.
    /// </summary>
    public RawQueryOptions ToRawQueryOptions()
    {
        RawQueryOptions options = new RawQueryOptions();
        Int32 rangeStart = Offset;
        Int32 rangeEnd = PageSize;
        options.AddComparison(3, ArchiveDbDataComparisonTypes.GreaterThanOrEqual, rangeStart); // левая граница диапазона
        options.AddComparison(3, ArchiveDbDataComparisonTypes.LessThanOrEqual, rangeEnd); // правая граница диапазона
        List<Int32> fields = new List<Int32>();
        List<ArchiveDbDataComparisonTypes> comparisons = new List<ArchiveDbDataComparisonTypes>();
        // A null Filters list gives only the range. An empty list adds one fixed equality on field
        // 4. Otherwise each filter value gets its own equality on field 4, passed as parallel
        // lists of equal length.
        if (Filters == null)
        {
            return options;
        }
        if (Filters.Count == 0)
        {
            options.AddComparison(4, ArchiveDbDataComparisonTypes.Equals, 146);
            return options;
        }
        for (Int32 index = 0; index < Filters.Count; index++)
        {
            fields.Add(4);
            comparisons.Add(ArchiveDbDataComparisonTypes.Equals);
        }
        options.AddComparison(fields, comparisons, Filters);
        return options;
    }
}
