using Gardalor;
using Gardalor.Archiving;
using HeatMaps.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;

namespace HeatMaps.Common
{
    /// <summary>
    /// Режим нормализации
    /// </summary>
    public enum NormMode
    {
        /// <summary> Нормализация по координатам </summary>
        [Description("Plugins.HeatMaps.NormModeSpace")]
        Coord = 0,
        /// <summary> Нормализация по времени </summary>
        [Description("Plugins.HeatMaps.NormModeTime")]
        Time = 1
    }

    /// <summary>
    /// Шкала
    /// </summary>
    public enum Scale
    {
        /// <summary> Линейная шкала </summary>
        [Description("Plugins.HeatMaps.ScaleLinear")]
        Linear = 0,
        /// <summary> Логарифмическая шкала </summary>
        [Description("Plugins.HeatMaps.ScaleLogarithmic")]
        Logarithmic = 1,
        /// <summary> Экспоненциальная шкала </summary>
        [Description("Plugins.HeatMaps.ScaleExponential")]
        Exponential = 2
    }

    /// <summary>
    /// Тип шкалы градаций цветов для палитры на карте тепла
    /// </summary>
    public enum ImageColorScheme
    {
        /// <summary> Синий -красный</summary>
        [Description("Plugins.HeatMaps.BlueRedColorType")]
        BlueRed = 0,
        /// <summary> Синий - зеленый - желтый - красный </summary>
        [Description("Plugins.HeatMaps.BlueGreenYellowRedColorType")]
        BlueGreenYellowRed = 1,
        /// <summary> фиолетовый - желтый </summary>
        [Description("Plugins.HeatMaps.VioletYellowColorType")]
        VioletYellow = 2
    }

    /// <summary>
    /// Уровни прозрачности
    /// </summary>
    public enum OpacityTypes
    {
        /// <summary> Прозрачность малая </summary>
        [Description("Plugins.HeatMaps.OpacityLow")]
        Low = 0,
        /// <summary> Прозрачность средняя </summary>
        [Description("Plugins.HeatMaps.OpacityMedium")]
        Medium = 1,
        /// <summary> Прозрачность большая </summary>
        [Description("Plugins.HeatMaps.OpacityHigh")]
        High = 2
    }
}

namespace HeatMaps.GUI.ReportGenerator
{
    /// <summary>
    /// Статус карты тепла
    /// </summary>
    public enum HeatMapStatus
    {
        /// <summary> Карта тепла в порядке </summary>
        Ok = 0,
        /// <summary> Нет данных </summary>
        NoData = 1,
        /// <summary> Нет архива </summary>
        NoArchive = 2,
        /// <summary> Исключенное время </summary>
        ExcludedTime = 3
    }
}

/// <summary>
/// Генератор картинок карт тепла
/// </summary>
public class HeatMapCache : IHeatMapCache, IDisposable
{
    /// <summary>
    /// Список карт тепла для архивов с картинкой карты тепла
    /// Ключ: Guid архива, Значение картинка
    /// </summary>
    private readonly Dictionary<Guid, Bitmap> _archiveImagesList;

    /// <summary>
    /// Список карт тепла для архивов с моделью данных карты тепла
    /// Ключ: Guid архива, Значение модель данных карты тепла
    /// </summary>
    private readonly Dictionary<Guid, MotionActivity<double>> _archiveHeatMapsModelsList;

    /// <summary>
    /// Список полноразмерных изображений с картой тепла
    /// </summary>
    private readonly Dictionary<Guid, Bitmap> _archiveFullImagesList;

    /// <summary>
    /// Кэш изображений карты тепла
    /// </summary>
    private readonly Dictionary<Guid, HeatMapLayer> _imagesCache;

    /// <summary>
    /// Статусы карт тепла
    /// </summary>
    private readonly Dictionary<Guid, HeatMaps.GUI.ReportGenerator.HeatMapStatus> _heatMapsStatuses;

    /// <summary>
    /// Флаг выбрана(видима) или нет карта тепла (для выделения в отчете)
    /// </summary>
    private readonly Dictionary<Guid, bool> _heatMapsSelected;

    /// <summary>
    /// Построитель данных карты тепла
    /// </summary>
    private HeatMapBuilder _builder;

    /// <summary>
    /// Текущий запрос к архиву
    /// </summary>
    private EventQuery _currentQuery;

    /// <summary>
    /// Интерфейс для работы с архивом
    /// </summary>
    private readonly IArchiveEventsReader reader;

    private readonly IPluginsConfigReader config;
        
    /// <summary>
    /// Поставщик интервалов архива
    /// </summary>
    private readonly ArchiveIntervalProvider _intervalProvider;

    /// <summary>
    /// Конструктор
    /// </summary>
    public HeatMapCache(IArchiveEventsReader rd, ArchiveIntervalProvider intervalProvider, IPluginsConfigReader conf)
    {
        reader = rd;
        _intervalProvider = intervalProvider;
        config = conf;
        // Кэш слоев карты тепла
        _imagesCache = new Dictionary<Guid, HeatMapLayer>();

        // Список карт тепла для архивов с картинкой карты тепла
        _archiveImagesList = new Dictionary<Guid, Bitmap>();

        // Список карт тепла для архивов с моделью данных карты тепла
        _archiveHeatMapsModelsList = new Dictionary<Guid, MotionActivity<double>>();

        // Список полноразмерных изображений с картой тепла
        _archiveFullImagesList = new Dictionary<Guid, Bitmap>();

        // Флаг для отметки выделения карты тепла
        _heatMapsSelected = new Dictionary<Guid, bool>();

        // Статусы карт тепла
        _heatMapsStatuses = new Dictionary<Guid, HeatMaps.GUI.ReportGenerator.HeatMapStatus>();
    }
   
    /// <summary>
    /// Получить для архива его карту тепла
    /// </summary>
    /// <param name="id">ID видеокамеры</param>
    /// <returns>Картинка с картой тепла</returns>
    public Bitmap GetHeatMapBitmap(Guid id)
    {
        // Returns the cached instance itself, not a copy; it stays owned by this cache and is
        // disposed by Dispose or may be replaced on the next rebuild.
        if (!_archiveImagesList.ContainsKey(id))
            return null;

        return _archiveImagesList[id];
    }

    /// <summary>
    /// Получить для архива данные его карты тепла
    /// </summary>
    /// <param name="id">ID видеокамеры</param>
    /// <returns>Данные карты тепла</returns>
    public MotionActivity<double> GetMotionActivity(Guid id)
    {
        // Presence is checked in the image dictionary, while the value is read from the model
        // dictionary; RebuildCaches fills both with the same camera ids, so the indexer below
        // finds the key as long as that stays true.
        if (!_archiveImagesList.ContainsKey(id))
            return null;

        return _archiveHeatMapsModelsList[id];
    }

    /// <summary>
    /// Получить данные карты тепла для архива видеокамеры.
    /// Если данные для своей камеры не найдены, то берутся любые камеры.
    /// </summary>
    /// <param name="id">ID видеокамеры</param>
    /// <returns>Данные карты тепла</returns>
    public MotionActivity<double> GetMotionActivityOrFirst(ref Guid id)
    {
        // Получаем данные карты тепла для камеры
        var heatmap = GetMotionActivity(id);

        // Если карты тепла для камеры не найдены, то берем любую карту тепла из камер
        if (heatmap == null && _archiveImagesList != null && _archiveHeatMapsModelsList != null &&
            _archiveHeatMapsModelsList.Count > 0)
        {
            // The substituted id comes from the image dictionary and the data from the model
            // dictionary, each taking its own first entry, so the caller receives both the
            // fallback data and the id it was taken from.
            id = _archiveImagesList.FirstOrDefault().Key;
            return _archiveHeatMapsModelsList.FirstOrDefault().Value;
        }

        return heatmap;
    }

    /// <summary>
    /// Получить статус карты тепла для камеры
    /// </summary>
    /// <param name="id">ID видеокамеры</param>
    /// <returns>Статус карты тепла для камеры</returns>
    public HeatMaps.GUI.ReportGenerator.HeatMapStatus GetHeatMapStatus(Guid id)
    {
        // A camera that is cached but has no status entry throws here, because the indexer does
        // not fall back. RebuildCaches never adds statuses, so any id it caches ends up this way.
        if (_archiveImagesList.ContainsKey(id))
            return _heatMapsStatuses[id];
        else
            return HeatMaps.GUI.ReportGenerator.HeatMapStatus.NoArchive;
    }

    /// <summary>
    /// Получить для архива его карту тепла полного размера
    /// </summary>
    /// <param name="id">ID видеокамеры</param>
    /// <returns>Полноразмерная картинка с картой тепла</returns>
    public Bitmap GetPreviewBitmap(Guid id)
    {
        // The preview comes from the full-size dictionary, which holds the composed image of the
        // whole layer stack for each camera.
        if (!_archiveFullImagesList.ContainsKey(id))
            return null;

        return _archiveFullImagesList[id];
    }

    /// <summary>
    /// Получить layer карты тепла по id камеры
    /// </summary>
    /// <param name="id">id камеры</param>
    /// <returns>Полноразмерный layer карты тепла </returns>
    public Bitmap GetTopLayerBitmap(Guid id)
    {
        // Walks the chain from the top layer downward. The result is the first layer found below a
        // run of info-panel or legend layers, so the image is composed without the header and
        // legend.
        var layer = _imagesCache.ContainsKey(id) ? _imagesCache[id] : null;
        HeatMapLayer prevLayer = null;
        HeatMapLayer resLayer = null;
        while (layer != null)
        {
            // The top layer itself is picked when it is neither an info panel nor a legend, so
            // the data layer is returned when header and legend are both turned off.
            if (
                ((prevLayer == null || prevLayer is HeatMapInfoPanel || prevLayer is HeatMapLegend) &&
                 !(layer is HeatMapInfoPanel || layer is HeatMapLegend)))
            {
                resLayer = layer;
                break;
            }
            prevLayer = layer;
            layer = layer.GetPreviousLayer();
        }
        return resLayer?.ComposeImage(true);
    }

    /// <summary>
    /// Получить словарь выделенных камер для карт тепла
    /// </summary>
    /// <returns>Словарь ID - видим ли карта тепла для этой камеры</returns>
    public Dictionary<Guid, bool> GetVisibilityFlags()
    {
        // Returns the live dictionary, so the caller sees it cleared and refilled by every
        // rebuild, and any change the caller makes alters the cache's own flags.
        return _heatMapsSelected;
    }

    /// <summary>
    /// Получить карту тепла камеры или первую доступную карту тепла
    /// </summary>
    /// <param name="id">ID камеры, для которой нужно получить данные</param>
    /// <returns>Картинка с картой тепла камеры или первой доступной видеокамеры.</returns>
    public Bitmap GetBitmapOrFirst(ref Guid id)
    {
        // Получаем карту тепла камеры
        var heatmap = GetHeatMapBitmap(id);

        // Если карты тепла для камеры не найдены, то берем любую карту тепла из камер
        if (heatmap == null && _archiveImagesList != null && _archiveImagesList.Count > 0)
        {
            // With no entry for the requested camera, id is overwritten through ref with whatever
            // key enumerates first, so callers must read id back to know which camera the image
            // belongs to.
            id = _archiveImagesList.FirstOrDefault().Key;

            // Возвращаем любую карту тепла
            return _archiveImagesList.FirstOrDefault().Value;
        }

        // Возвращаем карту тепла камеры
        return heatmap;
    }

    /// <summary>
    /// Подготовить карту тепла в соответствии с новыми параметрами
    /// </summary>
    /// <param name="p">Параметры отображения карты тепла</param>
    public void PrepareHeatMapImage(HeatMapSettings p)
    {
        // A null settings object leaves the builder, the query and every cache unchanged.
        if (p == null)
            return;

        // The builder and the query are fixed here. Later calls to RebuildCaches reuse both, so a
        // query set on their settings is ignored.
        _builder = new HeatMapBuilder(reader, p.Query, p.NormalizationMode);
        _currentQuery = p.Query;
        RebuildCaches(p);
    }

    /// <summary>
    /// Переделать карту тепла в любое другое время
    /// </summary>
    public void RebuildCaches(HeatMapSettings p)
    {
        if (_builder == null)
            return;
        if (p == null)
            return;
        // Overwrites the caller's query with the stored one, and the loop below then changes that
        // shared query's CameraId for each camera.
        p.Query = _currentQuery;
        // Visibility flags come from the builder's channels with activity, independent of
        // p.CameraIds.
        var sel = _builder.GetChannelsWithActivity();
        _heatMapsSelected.Clear();
        foreach (var val in sel)
            _heatMapsSelected.Add(val.Key, val.Value);
        // New images are first collected into local dictionaries, so a failure partway leaves the
        // stored caches as they were.
        var hotspots = new Dictionary<Guid, Bitmap>();
        var hotSpotsModels = new Dictionary<Guid, MotionActivity<double>>();
        var HotSpotsFullSize = new Dictionary<Guid, Bitmap>();
        // Генерируем новые image
        foreach (var id in p.CameraIds)
        {
            // CreateArchiveImage reads the camera from the query, so the query must point at this
            // camera before that call.
            p.Query.CameraId = id;
            var img = CreateArchiveImage(p, _builder);
            hotspots.Add(id, img);

            MotionActivity<double> model;
            // This must run after CreateArchiveImage, which stores the layer chain for this camera
            // that is read here.
            var fullSizeImage = CreateArchiveImageFullSize(id, out model);
            HotSpotsFullSize.Add(id, fullSizeImage);
            // A duplicate id in CameraIds makes Add throw, and nothing gets stored.
            hotSpotsModels.Add(id, model);
        }

        // Сохраняем новые имэйджи
        foreach (var oldImg in _archiveImagesList.Values)
            oldImg?.Dispose();
        _archiveImagesList.Clear();
        // The old bitmaps are disposed and removed, and the new set takes their place.
        foreach (var hotspot in hotspots)
            _archiveImagesList.Add(hotspot.Key, hotspot.Value);

        _archiveHeatMapsModelsList.Clear();
        foreach (var pair in hotSpotsModels)
            _archiveHeatMapsModelsList.Add(pair.Key, pair.Value);

        // Сохраняем новые имэйджи полного размера
        foreach (var oldImg in _archiveFullImagesList.Values)
            oldImg?.Dispose();
        _archiveFullImagesList.Clear();
        foreach (var hotspotfullSize in HotSpotsFullSize)
            _archiveFullImagesList.Add(hotspotfullSize.Key, hotspotfullSize.Value);
    }
    
    /// <summary>
    /// Освобождаем карту тепла
    /// </summary>
    public void Dispose()
    {
        // The model and status dictionaries hold no bitmaps and are not touched here.
        foreach (var img in _archiveImagesList.Values)
            img.Dispose();
        foreach (var img in _archiveFullImagesList.Values)
            img.Dispose();
        foreach (var layer in _imagesCache.Values)
            layer.Dispose();
    }

    /// <summary>
    /// Создать картинку с слоем карты тепла
    /// </summary>
    /// <param name="p">Параметры отображения карты тепла</param>
    /// <param name="source">Источник данных активности</param>
    /// <returns>Картинка с картой тепла</returns>
    private Bitmap CreateArchiveImage(HeatMapSettings p, IMotionActivitySource source)
    {
        if (p == null)
            return null;
        // The camera is taken from the query, so callers set CameraId before calling.
        var camera = p.Query.CameraId;
        MotionActivityLayer firstLayer = null;
        HeatMapLegend oldLegend = null;
        HeatMapInfoPanel oldPanel = null;
        // Scans the existing chain to pick out the data layer and the info panel so they can be
        // reused. The legend is never searched for, so oldLegend stays null and a new legend is
        // built every time.
        var layer = _imagesCache.ContainsKey(camera) ? _imagesCache[camera] : null;
        while (layer != null)
        {
            if (layer is MotionActivityLayer)
                firstLayer = layer as MotionActivityLayer;
            if (layer is HeatMapInfoPanel)
                oldPanel = layer as HeatMapInfoPanel;
            layer = layer.GetPreviousLayer();
        }
        // Every build starts from a new black base of the requested size, wrapped by the archive
        // image provider.
        HeatMapLayer newLayer = new EmptyLayer(p.ImageSize, Color.Black);
        newLayer = new HeatMapImageProvider(reader, _intervalProvider, config, newLayer, p.Query);

        // The color range has to be configured before the data layer and legend below read it.
        p.ColorRange.Configure(p.ColorScheme, p.ScaleType,
            OpacityMapping.GetOpacity(p.Opacity), p.MaxValue);

        if (firstLayer == null)
        {
            layer = new MotionActivityLayer(config, newLayer, p.Query, p.ColorRange, source);
        }
        else
        {
            // The reused data layer always takes the current schedule, data source and renderer.
            firstLayer.SetSchedule(p.Query);
            firstLayer.SetDataProvider(source);
            firstLayer.SetRenderer(p.ColorRange);

            // The reused layer is placed on top of the fresh base, and the old base is dropped.
            firstLayer.SetPreviousLayer(newLayer);
            layer = firstLayer;
        }
        
        if(p.IsShowLegend)
        {
            var newlevs = new HeatMapColorizer(p.ColorRange.Colors, p.ColorRange.ScaleType);
            if (oldLegend == null)
            {
                layer = new HeatMapLegend(layer, p.Query, newlevs);
            }
            else
            {
                if (p.ShowValues)
                    oldLegend.SetImageBuilder(newlevs);
                oldLegend.SetPreviousLayer(layer);
                layer = oldLegend;
            }
        }

        if(p.IsShowHeader)
        {
            if(oldPanel == null)
            {
                layer = new HeatMapInfoPanel(config, layer, p.Query);
            }
            else
            {
                oldPanel.SetQuery(p.Query);
                oldPanel.SetPreviousLayer(layer);
                layer = oldPanel;
            }
        }

        // Накладываем изображение на кэш с изображениями
        if(_imagesCache.ContainsKey(camera))
            _imagesCache[camera] = layer;
        else
            _imagesCache.Add(camera, layer);

        // The image is composed from the stored chain, not the full-size variant.
        return _imagesCache[camera].ComposeImage(false);
    }

    /// <summary>
    /// Создать картинку полного размера с слоем карты тепла
    /// </summary>
    /// <param name="camera">ID видеокамеры</param>
    /// <param name="o">Данные карты тепла</param>
    /// <returns>Полноразмерная картинка с картой тепла</returns>
    private Bitmap CreateArchiveImageFullSize(Guid camera, out MotionActivity<double> o)
    {
        MotionActivityLayer dataLayer = null;
        var layer = _imagesCache.ContainsKey(camera) ? _imagesCache[camera] : null;
        o = null;
        // Throws if no chain is cached for this camera, so CreateArchiveImage must run first. The
        // full image is composed before the walk.
        var prevLayer = layer.ComposeImage(true);
        while (layer != null)
        {
            if (layer is MotionActivityLayer)
                dataLayer = layer as MotionActivityLayer;
            layer = layer.GetPreviousLayer();
        }

        // With no data layer in the chain the composed image is discarded and null is returned,
        // and o stays null.
        if (dataLayer != null)
        {
            o = dataLayer.Activity;
            return prevLayer;
        }
        return null;
    }
}
