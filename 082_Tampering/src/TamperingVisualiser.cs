/*
 * Draws tampering notices as text on a channel's video panel through one DrawingVisual overlay,
 * which Initialize adds to the drawing panel. ProcessEvent handles an on-screen event by applying
 * the channel's rotation and then redrawing the overlay with the event's comment. A no-alert event
 * wipes the overlay. Each redraw replaces the earlier content, because RenderOpen starts the
 * visual's drawing anew. Initialize must run before any event arrives, since rotation uses the
 * stored panel and the toolset's config reader.
 */
using System;
using Tampering.Common;
using GUISDK.Themes;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Localization;

internal class TamperingVisualiser : PluginVisualiser
{
    /// <summary>
    /// Supplies the font size and the width-fit test, both derived from the panel width.
    /// </summary>
    private readonly PanelGeometry _panelParameters = new PanelGeometry();
    private readonly DrawingVisual _overlayVisual = new DrawingVisual();

    private IDrawingPanel _drawingPanel;

    public TamperingVisualiser(System.Guid id) : base(id)
    {
    }

    /// <summary>
    /// Exposes the same overlay that Initialize adds to the drawing panel.
    /// </summary>
    public override DrawingVisual RenderVisual => _overlayVisual;

    public override void Initialize(Guid channelId, IPluginClientToolSet toolset, IPluginVisualizerSet p)
    {
        this._drawingPanel = p.DrawingPanel;
        // The overlay is attached once; later drawing only changes its content.
        p.DrawingPanel.AddVisual(_overlayVisual);

        base.Initialize(channelId, toolset, p);
    }

    /// <summary>
    /// Отображения события детекта порчи на канале
    /// </summary>
    /// <param name="channelId">Id канала</param>
    /// <param name="chEv">Событие</param>
    /// <param name="isAlarm">true - тревога, false - штатная информация</param>
    public override void ProcessEvent(Guid channelId, Gardalor.RealTimeFrameProviding.RawEvent chEv, bool isAlarm)
    {
        if (chEv is Tampering.Common.TamperingOnScreenEvent)
        {
            // The rotation mode is looked up and applied on every on-screen event, not once at
            // initialization.
            var rotationMode = GetChannelRotationMode(channelId);
            RotateVisual(_overlayVisual, rotationMode);

            TamperingOnScreenEvent evt = (TamperingOnScreenEvent)chEv;
            this.DrawOnScreenEvent(evt);
        }

        // A no-alert event wipes the overlay; other event types leave it as it is.
        if (chEv is TamperingNoAlertEvent)
        {
            Clear();
        }
    }

    public void DrawOnScreenEvent(TamperingOnScreenEvent evt)
    {
        using (var drawingContext = _overlayVisual.RenderOpen())
        {
            var fontSize = _panelParameters.GetFontSize(DrawPanel.PanelWidth);
            
            var comment = evt.Comment;

            // The text origin is offset by two font sizes on each axis; for a font size of 12 the
            // text starts at (24, 24).
            var point = new System.Windows.Point {X = fontSize*2, Y = fontSize*2};
            var typeface = new Typeface(StyleDictionary.RegularFontFamily.Source);
            var brush = StyleDictionary.OrangeBrush;
            var ft = new FormattedText(comment,
                LocalizationManager.Instance.CurrentLanguage,
                System.Windows.FlowDirection.LeftToRight,
                typeface, 
                fontSize,
                brush);

            // When the panel is too narrow nothing is drawn, and because RenderOpen has already
            // begun a new drawing, the previous text disappears as well.
            if (_panelParameters.IsFitWidth(DrawPanel.PanelWidth))
            {
                drawingContext.DrawText(ft, point);
            }
        }
    }

    public override void Clear()
    {
        using (var dc = _overlayVisual.RenderOpen())
        {
            // Opening and closing the context with nothing drawn replaces the overlay with empty
            // content.
            dc.Close();
        }
    }

    private void RotateVisual(DrawingVisual visual, Gardalor.Config.RotationModes rotationMode)
    {
        // Returns without change when no visual is given.
        if (visual == null)
            return;

        if (rotationMode == Gardalor.Config.RotationModes.Angle180)
        {
            // Rotates 180 degrees about the panel centre. Other modes clear an earlier transform.
            visual.Transform = new System.Windows.Media.RotateTransform(180, _drawingPanel.PanelWidth / 2, _drawingPanel.PanelHeight / 2);
        }
        else
        {
            visual.Transform = null;
        }
    }

    /// <summary>
    /// Режим поворота текущего канала
    /// </summary>
    private Gardalor.Config.RotationModes GetChannelRotationMode(Guid channelId)
    {
        // Reads the main stream's rotation mode from the channel configuration found by Id.
        return this.PluginClientToolset.ConfigReader.FindChannel(channelId).MainStreamRotationMode;
    }
}
