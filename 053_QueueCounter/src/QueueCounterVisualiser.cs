/*
 * Draws detection zones and their queue counts over the drawing panel, and lets the user switch
 * this overlay with a checkable plugin menu item. Initialize adds the DrawingVisual to the panel,
 * gets or creates the persisted VisualiserParams, and then builds the menu item from its show
 * flag. ProcessEvent redraws only for QueueCountVisEvent and only while that flag is set. Each
 * redraw replaces the whole previous drawing, and turning the flag off clears it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using QueueCounter;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Controls;
using GUISDK.Themes;
using Localization;
using Strings = Localization.Strings;

class QueueCounterVisualiser : Gardalor.GUI.PluginVisualiser
{
    public QueueCounterVisualiser(Guid uid)
        : base(uid)
    {
    }

    public override DrawingVisual RenderVisual => _drawingVisual;

    private VisualiserParams _visualizerParams;
    private MenuAction _showQueuesMenuAction;

    private readonly PanelGeometry _labelScaler = new PanelGeometry();
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();
    private CultureInfo _currentCulture;

    /// <summary>
    /// Needs Initialize to have run, because the menu action is created there; checking it and then
    /// running the click handler stores true in the persisted params.
    /// </summary>
    protected override void ApplyDefaults()
    { 
        _showQueuesMenuAction.IsChecked = true;
        ShowQueue_Click(null);
    }

    public override void Initialize(Guid id, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        visualizerSet.DrawingPanel.AddVisual(_drawingVisual);
        base.Initialize(id, toolSet, visualizerSet);

        _currentCulture = LocalizationManager.Instance.CurrentLanguage;

        var visualizeParams = visualizerSet.VisualizeParams;
        // The params are kept with the visualize settings, so a new object, which shows queues by
        // default, is made only when none was stored.
        if (visualizeParams.ParamsRef == null)
            visualizeParams.ParamsRef = VisualiserParams.Create();

        _visualizerParams = (VisualiserParams)visualizeParams.ParamsRef;
        
        // Must come after _visualizerParams is set, because the menu item's initial check state is
        // read from it.
        InitializeMenuActios();
    }

    private void InitializeMenuActios()
    {
        _showQueuesMenuAction = new MenuAction(3, int.MaxValue - 1, null)
        {
            IsPlugin = true,
            IsCheckable = true,
            Header = Strings.Plugins.QueueCounter.ShowQueues,
            IsChecked = _visualizerParams.IsShowAnalystResult,
            Command = new RelayCommand(ShowQueue_Click)
        };

        RegisterPluginMenuAction(_showQueuesMenuAction);
    }
    
    /// <summary>
    /// Called by the menu command and by ApplyDefaults with null; the argument is ignored and the
    /// flag copies IsChecked. Hiding also wipes the drawing, since ProcessEvent stops redrawing and
    /// would otherwise leave the last frame on screen.
    /// </summary>
    private void ShowQueue_Click(object param)
    {
        _visualizerParams.IsShowAnalystResult = _showQueuesMenuAction.IsChecked;
        if (!_visualizerParams.IsShowAnalystResult) Clear();
    }
    
    public override void Clear()
    {
        // Opening and at once closing the render context replaces the visual's content with
        // nothing.
        _drawingVisual.RenderOpen().Close();
    }

    public override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm)
    {
        if (!_visualizerParams.IsShowAnalystResult)
            return;

        if (chEv is QueueCountVisEvent)
        {
            var visEvent = chEv as QueueCountVisEvent;

            DrawQueues(visEvent);
        }
    }

    public void DrawQueues(QueueCountVisEvent e)
    {
        // RenderOpen discards the previous content, so every event redraws all zones from scratch,
        // and the finally block closes the context even on the early return below.
        var dc = _drawingVisual.RenderOpen();
        try
        {
            double panelWidth = DrawPanel.PanelWidth;
            double panelHeight = DrawPanel.PanelHeight;
            // With no valid panel size the closed context leaves the visual empty.
            if (double.IsNaN(panelWidth) || double.IsNaN(panelHeight))
                return;

            double fontSize = _labelScaler.GetFontSize(panelWidth);

            var fillBrush = new SolidColorBrush(StyleDictionary.OrangeBrush.Color) { Opacity = 0.2 };
            var countBrush = new SolidColorBrush(StyleDictionary.WhiteBrush.Color) { Opacity = 0.7 };
            var alarmCountBrush = new SolidColorBrush(Colors.Red);
            var typeFace = new Typeface(StyleDictionary.RegularFontFamily.Source);
            var pen = new Pen(StyleDictionary.OrangeBrush, 1);

            // Рисуем зоны подсчета
            foreach (var analystObj in e.Data)
            {
                // Zone coordinates are fractions of the panel, e.g. Left 0.25 on an 800-wide panel
                // gives x = 200.
                var zoneRect = new Rect(
                        analystObj.ZoneRect.Left * panelWidth,
                        analystObj.ZoneRect.Top * panelHeight,
                        analystObj.ZoneRect.Width * panelWidth,
                        analystObj.ZoneRect.Height * panelHeight);

                dc.DrawRectangle(
                    fillBrush,
                    pen,
                    zoneRect);

                // Подготавливам текст подсчета
                FormattedText cntText;
                // Counts up to MaxCnt use the semi-transparent white brush; above it the label
                // gets a leading '!' and turns red, e.g. Cnt 6 with MaxCnt 5 shows "!Name: 6".
                if (analystObj.Cnt <= analystObj.MaxCnt)
                    cntText = new FormattedText(
                        $"{analystObj.Name}: {analystObj.Cnt}",
                        _currentCulture,
                        FlowDirection.LeftToRight,
                        typeFace,
                        fontSize,
                        countBrush);
                else
                    cntText = new FormattedText(
                        $"!{analystObj.Name}: {analystObj.Cnt}",
                        _currentCulture,
                        FlowDirection.LeftToRight,
                        typeFace,
                        fontSize,
                        alarmCountBrush);

                // Labels appear only when the scaler says the panel is wide enough; otherwise only
                // the zone rectangles are drawn.
                if (_labelScaler.IsFitWidth(panelWidth))
                {
                    // Dark backing at the zone's top-left corner, 6 px wider and 1 px taller than
                    // the text; the text is shifted by 2 and 1 to sit inside it.
                    var textBGRect = new Rect(
                        analystObj.ZoneRect.Left * panelWidth,
                        analystObj.ZoneRect.Top * panelHeight,
                        cntText.Width + 6,
                        cntText.Height + 1);

                    var textBG = new SolidColorBrush(StyleDictionary.DarkBrush.Color);
                    textBG.Opacity = StyleDictionary.ComponentOpacity;

                    dc.DrawRectangle(textBG, null, textBGRect);

                    dc.DrawText(cntText, new Point(
                       analystObj.ZoneRect.Left * panelWidth + 2,
                       analystObj.ZoneRect.Top * panelHeight + 1));
                }
            }
        }
        finally
        {
            dc.Close();
        }
    }
}
