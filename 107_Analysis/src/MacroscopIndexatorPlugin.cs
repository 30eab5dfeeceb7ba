/*
 * Connects a motion indexer to the host. Initialize registers the type and stores application info
 * that setup later reads, and SetParameters stores the settings and forces setup to run again.
 * Each IndexFrame call first makes sure setup has run. It then either segments the motion map or,
 * on an already segmented map, lets the human and car indexers describe each object whose size
 * fits the settings. After that it builds color clusters for fitting objects and attaches them to
 * a MacroscopIndex in the object's description. Finished indexes go through the channel's index
 * queue in StoreObject and FindIndexes.
 */
using System;
using System.IO;
using System.Windows;
using Gardalor;
using Gardalor.Analysis;
using Gardalor.Analysis.ObjectIndexing;


public class MacroscopIndexatorPlugin : MotionAnalysisScope, IPlugin
{
    /// <summary>
    /// PluginId() parses this text, while Id returns a different fixed GUID.
    /// </summary>
    public const string PluginIdText = "AAEFB04F-D85A-4A5F-9F28-78CE494BEDCF";

    private HumanIndexer _headIndexator;
    private CarIndexer _carIndexator;
    private CascadeSettingsBase _tags;
    private MotionMapBuilder _indexatorProcessingSupport;
    private IObjectIndexQueue _indexWriter;
    private bool _isInited;

    public Guid Id => new Guid("C403DDA6-205F-4176-B90E-82F63AF53036");

    public string Name => "Macroscop Indexator v2";
    public string Vendor => "Macroscop";

    /// <summary>
    /// Static, so the info stored by Initialize is shared by every instance of the plugin.
    /// </summary>
    private static IPluginAppInfo _appInfo;

    private static IPluginAppInfo _AppInfo
    {
        get { return _appInfo; }
        set { _appInfo = value; }
    }

    private bool _initializeRules()
    {
        // Setup waits for the analysis subsystem; until then IndexFrame skips every frame.
        if (!AnalysisInitializer.IsInitialized)
            return false;

        // Once setup is done it is not repeated until SetParameters clears the flag.
        if (_isInited)
            return true;

        _headIndexator = new HumanIndexer();
        _carIndexator = new CarIndexer();

        // Relies on _AppInfo from Initialize and on _tags from SetParameters.
        var dataPath = Path.Combine(_AppInfo.AppPath, ClassifierParameters.DataFolder, "cc");
        // Any earlier builder is disposed before one with the current settings replaces it.
        if (_indexatorProcessingSupport != null)
            _indexatorProcessingSupport.Dispose();
        _indexatorProcessingSupport =
            new MotionMapBuilder(new CascadeSettings(_tags), dataPath);

        // With an empty channel id no queue is fetched, so _indexWriter keeps its earlier value,
        // which StoreObject and FindIndexes then use.
        if (_tags.ChannelId != Guid.Empty)
        {
            _indexWriter = SearchIndexFacade.GetIndexBuilder(_tags.ChannelId);
        }

        _isInited = true;

        return true;
    }

    public override void SetParameters(CascadeSettingsBase _params)
    {
        // Clearing the flag forces a rebuild with the new settings; if analysis is not initialized
        // yet, the rebuild happens on a later IndexFrame.
        _isInited = false;
        _tags = _params;
        _initializeRules();
    }

    public override Guid PluginId()
    {
        return new Guid(PluginIdText);
    }
    
    public void Initialize(IPluginHost host)
    {
        host.RegisterIndexator(GetType());
        _AppInfo = host.GetAppInfo();
    }

    public override MotionMap DetectMotion(
        ImageData _inImage, // [IN] исходное изображение
        MotionMap _map, // [IN] карта движения
        out ImageData _result // [OUT] исходное изображение, на котором выделен задний план
    )
    {
        // Shutdown sets the builder to null, so this call needs setup to have run again
        // afterwards.
        return _indexatorProcessingSupport.ProcessFrame(_inImage, _map, out _result);
    }

    public override MotionMap ClassifyMotion(
        ImageData _imageData, // исходное изображение
        PossibleClasses _classSet, // множество альтернативных классов при решении задачи классификации
        bool _COLLECTOBJECT // является ли текущий вызов сбором выборки для обучения, либо идет автоматическая разметка видеоархива
        )
    {
        return MotionMapFactory.CreateMotionMap(_imageData, _classSet, _COLLECTOBJECT);
    }

    public override void StoreObject(AbstractIndex objectIndex, Guid objectId, DateTime startCapturingTime, Guid parentActorId)
    {
        _indexWriter.PushObject(objectIndex, objectId, startCapturingTime, parentActorId);
    }

    public override bool FindIndexes(
        ref System.Collections.Generic.List<int> _indexes, 
        ref Guid _objectId,
        ref DateTime _startCapturingTime,
        ref Guid _parentActorId)
    {
        return _indexWriter.TryGetIndexes(ref _indexes, ref _objectId, ref _startCapturingTime, ref _parentActorId);
    }

    public override void ReleaseSource()
    {
        if (_tags != null)
        {
            SearchIndexFacade.Destroy(_tags.ChannelId);
        }
    }

    public override void Shutdown()
    {
        // The null check makes repeated Shutdown calls do nothing.
        if (_indexatorProcessingSupport != null)
        {
            _indexatorProcessingSupport.Dispose();
            _indexatorProcessingSupport = null;
        }
    }

    public override void IndexFrame(
        ImageData _inImage, // [IN] исходное изображение
        MotionMap _map, // [IN] карта движения
        BackgroundImage _backImage, // [IN] фоновое изображение
        FrameSettings _motionColorType
    )
    {
        if (!_initializeRules())
            return;

        ImageRepacker.PrepareFrame(_inImage);

        // Only a map that is already segmented gets per-object description, and even then not when
        // colors are loaded from file; an unsegmented map is segmented here instead.
        if (MotionGeometry.IsSegmented(_map))
        {
            if (!_motionColorType.LoadColorsFromFile)
            {
                _groupsProcessing(_inImage, _map, _backImage);
            }
        }
        else
        {
            MotionGeometry.Segment(_map);
        }

        // Color indexing runs in both branches.
        _objectsProcessing(_inImage, _motionColorType, _map);
    }

    void _groupsProcessing(
        ImageData _inImage,
        MotionMap _map, // [IN] карта движения
        BackgroundImage _backImage // [IN] фоновое изображение
    )
    {
        for (int _objectId = 0; _objectId < _map.motionObjects.Count; _objectId++)
        {
            MotionObject _motionObject = _map.motionObjects[_objectId];

            // Objects outside the size limits lose their description, so _objectsProcessing gives
            // any of them it still accepts a fresh no-class description.
            if (!_MOFits(_motionObject.GetRelativeResponse(), _tags))
            {
                _motionObject.ObjectDescription = null;
                continue;
            }

            // Each fitting object is passed to the human indexer first and then to the car
            // indexer.
            _headIndexator.IndexMotionObject(_objectId, _map, _inImage, _backImage);
            _carIndexator.IndexMotionObject(_objectId, _map, _inImage, _backImage);
        }
    }

    private void _objectsProcessing(
        ImageData _inImage, // [IN] исходное изображение
        FrameSettings _motionColorType,
        MotionMap _map // [IN] карта движения
    ){
        bool _isDrawn = _motionColorType.IsDrawn;
        bool _colorIndexation = _motionColorType.ColorIndexation;

        // Relative responses are taken before any object is extended, and they are indexed like
        // motionObjects.
        Rect[] _mapResult = _map.GetRelativeResponses();

        for (int i = 0; i < _map.MotionObjectsCount; i++)
        {
            MotionObject _mo = _map.motionObjects[i];
            // The response rectangle is also taken before extension, so a no-class topology uses
            // the unextended bounds.
            var _response = GetResponseRect(_mo);

            if (!_isDrawn)
            {
                // Objects not drawn by the user are extended with a factor of one third before
                // their mask is built.
                _mo.ExtendMotionObject(0.3333333333333333);
            }

            if (_MOFits(_mapResult[i], _tags))
            {
                var _croppedMask = CropMask(_inImage.Data, _inImage.Stride, _mo);

                if (_croppedMask == null)
                    continue;

                // The width and height are clipped to one less than the mask size; for MinX 10 and
                // MaxX 19 the width is 10 unless the mask is 10 or fewer pixels wide.
                var _box = new Rect(_mo.MinX, _mo.MinY,
                    Math.Min(_croppedMask.Width - 1, _mo.MaxX - _mo.MinX + 1),
                    Math.Min(_croppedMask.Height - 1, _mo.MaxY - _mo.MinY + 1));

                var _clusters = new System.Collections.Generic.List<ColorCluster>();

                // Stays 1 when the region search is skipped, so clustering still runs.
                short _maskResult = 1;

                if (MotionGeometry.IsSegmented(_map) && !_colorIndexation)
                {
                    _maskResult = MotionMapRefiner.FindBestRegion(_croppedMask.Data,
                        ref _croppedMask.Mask, (
                            short) _croppedMask.Width,
                        (short) _croppedMask.Height, _croppedMask.Stride,
                        _box, "", "");
                }

                MacroscopIndex _HumanIndex;

                // A negative region result skips clustering, and the object's index then receives
                // an empty cluster list.
                if (_maskResult >= 0)
                {
                    bool useFullRect = !_motionColorType.LoadColorsFromFile;

                    ColorClusterer.ExtractClusters(i + 1,
                        ref _clusters,
                        _croppedMask.Width, _croppedMask.Height,
                        _croppedMask.Data, _croppedMask.Mask,
                        useFullRect, _box);


                    // A failure while computing cluster features is logged, and processing goes on
                    // with the clusters as they are.
                    try
                    {
                        ColorClusterer.ComputeClusterFeatures(_clusters, i + 1,
                            _croppedMask.Width, _croppedMask.Height,
                            _croppedMask.Data, _croppedMask.Mask,
                            _croppedMask.Stride, _box);
                    }
                    catch (Exception _e)
                    {
                        ErrorLogger.Log(_e, "Ошибка при нормировке индексов");
                    }

                    // An object with no clusters is skipped here, leaving its description
                    // unchanged.
                    if (_clusters.Count == 0)
                        continue;

                    ClusterMath.RemoveEdgeClusters(_clusters);
                }

                // An object without a description gets a no-class description over its response
                // and a new index, marked by whether the map was segmented.
                if (_mo.ObjectDescription == null)
                {
                    ObjectTopology topology = new MotionTopology(_response);
                    _mo.ObjectDescription = new Gardalor.Analysis.ObjectIndexing.NoClassDescription(
                        topology,
                        _isDrawn, false, double.NaN);

                    _HumanIndex = new MacroscopIndex(MotionGeometry.IsSegmented(_map));
                }
                else
                {
                    // An existing description must be an ObjectDescriptionBase holding a
                    // MacroscopIndex, otherwise the casts throw.
                    _HumanIndex = (MacroscopIndex)((ObjectDescriptionBase)_mo.ObjectDescription).GetIndex();
                }

                // The new clusters are appended to any clusters the index already holds.
                Gardalor.Analysis.VideoObjectIndex valueFromIndex = _HumanIndex.VideoIndex;
                valueFromIndex.IsDrawn = _isDrawn;
                valueFromIndex.clusters.AddRange(_clusters);

                ((ObjectDescriptionBase)_mo.ObjectDescription).SetIndex(_HumanIndex);
            }
        }
    }

    private static Rect GetResponseRect(MotionObject _motionObject)
    {
        // Width and height are clipped to one less than the map size; MinX 0 and MaxX 99 on a
        // 100-wide map give a width of 99.
        return new Rect(_motionObject.MinX, _motionObject.MinY,
            Math.Min(_motionObject.MapWidth - 1, _motionObject.MaxX - _motionObject.MinX + 1),
            Math.Min(_motionObject.MapHeight - 1, _motionObject.MaxY - _motionObject.MinY + 1));
    }

    private static bool _MOFits(Rect a, CascadeSettingsBase queryParams)
    {
        // All four bounds are inclusive.
        return a.Width >= queryParams.MinScaleX
            && a.Width <= queryParams.MaxScaleX
            && a.Height >= queryParams.MinScaleY
            && a.Height <= queryParams.MaxScaleY;
    }


    /// <summary>
    /// Frame data with a mask indexed as [x, y] and the map size it covers.
    /// </summary>
    public class ObjectFrame
    {
        public int Width;
        public int Height;
        public byte[,] Mask;
        public byte[] Data;
        public int Stride;
    }

    /// <summary>
    /// Wraps the caller's full frame buffer together with a map-sized mask of the object.
    /// </summary>
    private static ObjectFrame CropMask(byte[] _data, int _stride,
        MotionObject _motionObject)
    {
        return new ObjectFrame
        {
            Data = _data,
            Mask = BuildMask(_motionObject),
            Height = _motionObject.MapHeight,
            Width = _motionObject.MapWidth,
            Stride = _stride
        };
    }

    /// <summary>
    /// Pixels listed for the object become 1 and all others stay 0; a repeated coordinate just sets
    /// the same cell again.
    /// </summary>
    private static byte[,] BuildMask(MotionObject _motionObject)
    {
        //Восстановление и создание маски распознанного объекта.
        var _mask = new byte[_motionObject.MapWidth, _motionObject.MapHeight];

        for (int i = 0; i < _motionObject.ObjectPixelsCount; i++)
        {
            //Элементы маски, где находится объект равен 1.
            _mask[_motionObject.motionX[i], _motionObject.motionY[i]] = 1;
        }

        return _mask;
    }
}
