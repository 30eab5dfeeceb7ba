/*
 * Live overlay that draws heat-map images, received as events, over the video panel. Initialize
 * adds the drawing visual to the panel, reuses or creates the persisted parameters and registers a
 * checkable menu item. The item's checked state drives IsShowHeatMap, and turning it off clears
 * the overlay. Each incoming event's JPEG replaces the visual's content at half opacity.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gardalor;
using Gardalor.GUI;
using GUISDK.Controls;
using Gardalor.RealTimeFrameProviding;
using HeatMaps;

class HeatMapVisualizer : PluginVisualiser
{
    private HeatMapVisualizerParams _params;
    private MenuAction _showHeatMapMenuAction;
    private readonly DrawingVisual _visual = new DrawingVisual();

    public HeatMapVisualizer(Guid id) : base(id)
    {
    }

    public override DrawingVisual RenderVisual => _visual;

    public override void Initialize(Guid id, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(id, toolSet, visualizerSet);
        DrawPanel.AddVisual(_visual);
        var visualizeParams = visualizerSet.VisualizeParams;
        // Parameters kept by the host are reused, and a new set is stored only when none exists,
        // so the menu item starts from the saved flag.
        if (visualizeParams.ParamsRef == null)
            visualizeParams.ParamsRef = HeatMapVisualizerParams.Create();
        _params = (HeatMapVisualizerParams)visualizeParams.ParamsRef;
        CreateMenuAction();
    }

    private void CreateMenuAction()
    {
        _showHeatMapMenuAction = new MenuAction(3, 2147483646, null)
        {
            IsImage = true,
            PathImage = (Geometry)GUISDK.Themes.PathIconDictionary.GetTemplateByName("HeatMap24Px"),
            IsCheckable = true,
            IsPlugin = true,
            Header = Localization.Strings.Plugins.HeatMaps.ShowHeatMapMenuItem,
            IsChecked = _params.IsShowHeatMap,
            Command = new RelayCommand(OnShowHeatMapCommand)
        };
        RegisterPluginMenuAction(_showHeatMapMenuAction);
    }

    private void OnShowHeatMapCommand(object parameter)
    {
        // Reads the state the menu item has already toggled instead of flipping the flag itself,
        // which keeps the flag and the check mark in step.
        _params.IsShowHeatMap = ((MenuItem)_showHeatMapMenuAction).IsChecked;
        if (!_params.IsShowHeatMap)
            Clear();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        var heatMapEvent = chEv as HeatMapShowOnScreenEvent;
        if (heatMapEvent == null || !_params.IsShowHeatMap)
            return;

        // RenderOpen discards the previous drawing, so each event replaces the overlay rather than
        // adding to it. The image is stretched to the full panel size.
        using (var stream = new MemoryStream(heatMapEvent.JpgImage))
        using (var bitmap = new Bitmap(stream))
        using (var drawingContext = _visual.RenderOpen())
        {
            try
            {
                DrawHeatMap(bitmap, drawingContext);
            }
            finally
            {
                drawingContext.Close();
            }
        }
    }

    private void DrawHeatMap(Bitmap bitmap, DrawingContext drawingContext)
    {
        drawingContext.PushOpacity(0.5);
        var rect = new Rect(0, 0, DrawPanel.PanelWidth, DrawPanel.PanelHeight);
        if (bitmap == null)
            return;
        BitmapSource source = BitmapConverter.ToBitmapSource(bitmap);
        drawingContext.DrawImage(source, rect);
        drawingContext.PushOpacity(1);
    }

    public override void Clear()
    {
        // Opening and closing a render context with nothing drawn empties the visual.
        _visual.RenderOpen().Close();
    }

    protected override void ApplyDefaults()
    {
        ((MenuItem)_showHeatMapMenuAction).IsChecked = true;
        // Applies the checked default through the same path a user click takes, so the flag
        // matches the menu item.
        OnShowHeatMapCommand(null);
    }
}
