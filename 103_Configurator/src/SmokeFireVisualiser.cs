/*
 * Base for the live fire and smoke overlays. Initialize must run before any event arrives: it
 * attaches the drawing visual to the panel, loads the analyst's channel settings and binds the
 * shared VisualiserParams that subclasses consult. The two Process methods filter an incoming
 * event by type and choose its colour and title. They then pass its rectangle to
 * DrawEventRectangle, which redraws the visual from scratch.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using GUISDK.Themes;
using SmokeFireDetectorLogic;

internal abstract class SmokeFireVisualiser : PluginVisualiser
{
    protected readonly DrawingVisual visual = new DrawingVisual();
    protected IDrawingPanel drawingPanel;
    protected DrawingContext drawingContext;
    protected SmokeFireDetectorSettings settings;
    protected VisualiserParams visualiserParams;
    readonly PanelGeometry scaleHelper = new PanelGeometry();

    /// <summary>The smoke and fire analyst (SmokeFireDetectorAnalystClient's id) whose channel settings are read.</summary>
    protected static readonly Guid AnalystPluginId = new Guid("F41B3543-2738-4D8B-9FCE-E2399A7E9220");

    protected SmokeFireVisualiser(Guid pluginId) : base(pluginId)
    {
    }

    public abstract string FireEventName { get; } // title of Event (Alarm)

    public abstract string PossibleFireEventName { get; } // title of potential Event (Alarm)

    public override void Initialize(Guid pluginId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(pluginId, toolSet, visualizerSet);

        drawingPanel = visualizerSet.DrawingPanel;
        drawingPanel.AddVisual(visual);

        var channelSettings = (SmokeFireDetectorSettings) toolSet.ConfigReader.GetFullPluginSettingsForChannel(AnalystPluginId, pluginId).channelSpecificSettings;
        // Null settings fall back to defaults, so subclasses can read settings without a null
        // check.
        settings = channelSettings ?? SmokeFireDetectorSettings.GetDefaultSettings();

        var visualizerParams = visualizerSet.VisualizeParams;
        // A new VisualiserParams is stored only when ParamsRef is empty; an existing one is
        // reused, so its draw flags survive re-initialisation.
        visualizerParams.ParamsRef = visualizerParams.ParamsRef ?? new VisualiserParams();
        visualiserParams = (VisualiserParams)visualizerParams.ParamsRef;
    }

    public abstract override void ProcessEvent(Guid channelId, RawEvent chEv, bool isAlarm);

    protected void ProcessVisualisatorAlarmEvent<TVisAlarmEvent>(RawEvent chEv)
        where TVisAlarmEvent : SmokeFireBaseEvent
    {
        if (!(chEv is TVisAlarmEvent))
            return;
        
        var e = (TVisAlarmEvent)chEv;

        // Nothing clears the overlay, Alarm draws red with FireEventName, and any other state
        // draws orange with PossibleFireEventName.
        if (e.State == DetectorState.Nothing)
        {
            Clear();
        }
        else
        {
            var brush = StyleDictionary.OrangeBrush;
            var title = PossibleFireEventName;
            if (e.State == DetectorState.Alarm)
            {
                brush = new SolidColorBrush(Colors.Red);
                title = FireEventName;
            }

            DrawEventRectangle(e.Rect, title, brush);
        }
    }

    protected void ProcessAlarmEvent<TAlarmEventType>(RawEvent chEv) where TAlarmEventType : RectContainingEvent
    {
        if (!(chEv is TAlarmEventType))
            return;
        
        var e = (TAlarmEventType)chEv;

        // The state is not consulted here: every matching alarm event is drawn red with
        // FireEventName.
        var brush = new SolidColorBrush(Colors.Red);

        DrawEventRectangle(e.Rect, FireEventName, brush);
    }

    protected void DrawEventRectangle(Rect rect, string title, SolidColorBrush brush)
    {
        var panelSize = DrawPanel.PanelWidth;
        var panelHeight = DrawPanel.PanelHeight;

        var textFontSize = scaleHelper.GetFontSize(panelSize);

        // RenderOpen replaces the visual's previous content, so only the latest rectangle is
        // shown, and an invalid rect leaves the visual empty.
        drawingContext = visual.RenderOpen();

        var borderPen = new Pen(brush, 2);
        var font = new Typeface(StyleDictionary.RegularFontFamily.Source);

        try
        {
            if (rect.X >= 0 && rect.Y >= 0 && rect.Width > 0 && rect.Height > 0)
            {
                // Rect is given in fractions of the panel: X 0.25 and Width 0.5 on a 640-pixel
                // panel give x 160 and width 320.
                var r = new Rect(rect.X * panelSize, rect.Y * panelHeight, rect.Width * panelSize, rect.Height * panelHeight);
                drawingContext.DrawRectangle(null, borderPen, r);
                // The text sits inside the box at its bottom-left, one pixel from the left edge
                // and the font size plus four pixels above the bottom.
                var pointForText = new Point { X = r.Left + 1, Y = r.Bottom - textFontSize - 4 };
                var formattedText = new FormattedText(title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, font, Math.Round(textFontSize), brush);
                if (scaleHelper.IsFitWidth(panelSize))
                    drawingContext.DrawText(formattedText, pointForText);
            }
        }
        finally
        {
            // Closing in finally commits what was drawn even if drawing throws, and clearing the
            // field keeps no stale context.
            drawingContext.Close();
            drawingContext = null;
        }
    }

    public override void Clear()
    {
        // Opening and closing without drawing empties the visual.
        visual.RenderOpen().Close();
    }
}
