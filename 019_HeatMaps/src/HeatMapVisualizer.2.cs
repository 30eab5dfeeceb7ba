/*
 * Draws heat-map images over a channel's video panel in real time. Initialize adds a drawing
 * visual to the panel, attaches the shared visualizer parameters and creates a checkable menu
 * item. The item's command copies its check state into IsShowHeatMap and clears the drawing when
 * it is turned off. ProcessEvent decodes the image bytes of each on-screen heat-map event and
 * redraws, but only while IsShowHeatMap is true. Initialize must run before ProcessEvent or
 * OnActivated, since both use what it creates.
 */
using System;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using System.Windows.Controls;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using GUISDK.Themes;
using HeatMaps;

internal class HeatMapVisualizer : PluginVisualiser
{
    private readonly DrawingVisual _drawVisual = new DrawingVisual();

    private HeatMapVisualizerParams _visualizerParams;
    #region MenuActions

    private MenuAction _showHeatMapMenuAction;

    #endregion

    public HeatMapVisualizer(Guid channelId) : base(channelId)
    {
    }

    public override DrawingVisual Visuals
    {
        get { return _drawVisual; }
    }

    public override void Initialize(Guid channelId, IPluginToolSet toolSet, IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(channelId, toolSet, pluginVisualizerSet);

        DrawPanel.AddVisual(_drawVisual);

        PluginVisualizerParams visualizerParams = pluginVisualizerSet.VisualizeParams;
        // An existing parameter object is reused, so a previously chosen show flag carries over;
        // only an empty slot gets fresh defaults.
        if (visualizerParams.ParamsRef == null)
            visualizerParams.ParamsRef = HeatMapVisualizerParams.Create();

        _visualizerParams = (HeatMapVisualizerParams) visualizerParams.ParamsRef;

        CreateMenuActions();
    }

    private void CreateMenuActions()
    {
        _showHeatMapMenuAction = new MenuAction(PluginMenuGroup.Visualisation, Int32.MaxValue - 1, null)
        {
            IsImage = true,
            PathImage = PathIconDictionary.GetTemplateByName("HeatMap24Px"),
            IsCheckable = true,
            IsPlugin = true,
            Header = Localization.Strings.Plugins.HeatMaps.ShowHeatMapMenuItem,
            IsChecked = _visualizerParams.IsShowHeatMap,
            Command = new RelayCommand(ShowHeatMapOnChannel)
        };

        RegisterPluginMenuAction(_showHeatMapMenuAction);
    }

    private void ShowHeatMapOnChannel(object o)
    {
        // Copies the menu item's current check state; turning it off also wipes whatever heat map
        // is drawn.
        _visualizerParams.IsShowHeatMap = _showHeatMapMenuAction.IsChecked;

        if (!_visualizerParams.IsShowHeatMap)
            Clear();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        HeatMapShowOnScreenEvent heatMapShowOnScreenEvent = chEv as HeatMapShowOnScreenEvent;

        if (heatMapShowOnScreenEvent != null && _visualizerParams.IsShowHeatMap)
        {
            using (var stream = new MemoryStream(heatMapShowOnScreenEvent.JpgImage))
            {
                using (var bitmap = new Bitmap(stream))
                {
                    // RenderOpen discards the visual's previous drawing, so each event replaces
                    // the last heat map instead of stacking on it.
                    using (DrawingContext drawingContext = _drawVisual.RenderOpen())
                    {
                        try
                        {
                            DrawImageOnPanel(bitmap, drawingContext);
                        }
                        finally
                        {
                            drawingContext.Close();
                        }
                    }
                }
            }
        }
    }

    private void DrawImageOnPanel(Bitmap bitmap, DrawingContext dc)
    {
        dc.PushOpacity(0.5);

        // The target rectangle spans the whole panel, so the image is stretched to panel size
        // whatever its own proportions.
        Rect rect = new Rect(0, 0, DrawPanel.PanelWidth, DrawPanel.PanelHeight);
        if (bitmap == null)
            return;

        BitmapSource bitmapSource = ImageConverter.ToBitmapSource(bitmap);
        dc.DrawImage(bitmapSource, rect);

        dc.PushOpacity(1);
    }

    public override void Clear()
    {
        // Opening and closing a render context with nothing drawn leaves the visual empty.
        _drawVisual.RenderOpen().Close();
    }

    protected override void OnActivated()
    {
        // Activation always turns the overlay on, whatever the flag was before.
        _showHeatMapMenuAction.IsChecked = true;
        ShowHeatMapOnChannel(null);
    }
}
