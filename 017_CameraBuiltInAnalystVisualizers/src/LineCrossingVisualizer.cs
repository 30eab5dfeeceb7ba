/*
 * LineCrossingVisualiser2 takes raw events from the host, keeps only line-crossing detection
 * events and forwards them to a LineCrossingVisualiserBase chosen in Initialize:
 * LineCrossingVisualiser in archive mode, LineCrossingOverlay otherwise. The overlay keeps
 * CrossingLineItem objects keyed by line id, redraws every known line into the shared
 * DrawingVisual on each event, and rescales them all when the controls container changes size.
 * CrossingLineItem holds a line's endpoints, the panel size they were computed for, and a pen and
 * label whose colour shows whether the line is active. Initialize has to run before events arrive,
 * because the forwarding target is created there.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.LineCrossing;
using CameraLineCrossingDetectionEvent = Basic.Device.Analysts.LineCrossing.CameraLineCrossingDetectionEvent;

public class LineCrossingVisualiser2 : PluginVisualiser
{
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();
    /// <summary>
    /// Created in Initialize and disposed in Release or when Initialize runs again.
    /// </summary>
    private LineCrossingVisualiserBase _visualizer;

    public LineCrossingVisualiser2(Guid id) : base(id)
    {
    }

    public override DrawingVisual RenderVisual
    {
        get { return this._drawingVisual; }
    }

    public override void Initialize(Guid visualizableUnitID, IPluginClientToolSet pluginClientToolSet, IPluginVisualizerSet pluginVisualizerSet)
    {
        base.Initialize(visualizableUnitID, pluginClientToolSet, pluginVisualizerSet);

        // Initialize can run more than once, so the previous visualizer is disposed before it is
        // replaced.
        this._visualizer?.Dispose();

        // Archive playback draws only on the draw panel; live view also needs the controls
        // container for resize events and the DrawingVisual exposed as RenderVisual.
        if (this.ArchiveMode)
            this._visualizer = new LineCrossingVisualiser(this.DrawPanel);
        else
            this._visualizer = new LineCrossingOverlay(this.DrawPanel, this.ControlsContrainer, this._drawingVisual);
    }

    public override void Release()
    {
        this._visualizer?.Dispose();
        // Clearing the reference keeps a later Release from disposing the same visualizer twice.
        this._visualizer = null;
        base.Release();
    }

    public override void Clear()
    {
    }

    public override void ProcessEvent(Guid chId, RawEvent chEv, bool isAlarm)
    {
        // Exceptions are logged and swallowed so they do not propagate to the caller.
        try
        {
            if (!(chEv is CameraLineCrossingDetectionEvent ev))
                return;
            this._visualizer.SetCurrentEvent(ev);
        }
        catch (Exception ex)
        {
            ErrorLogger.Error(ex, "Error while visualizing crossing line detection event");
        }
    }
}

public class LineCrossingOverlay : LineCrossingVisualiserBase
{
    private readonly Canvas _controlsContrainer;
    /// <summary>
    /// Known lines keyed by line id; entries are added the first time an id appears and are never
    /// removed.
    /// </summary>
    private readonly Dictionary<int, CrossingLineItem> _crossingLines;
    private readonly IDrawingPanel _drawPanel;
    private readonly DrawingVisual _drawingVisual;

    public LineCrossingOverlay(IDrawingPanel drawPanel, Canvas controlsContrainer, DrawingVisual drawingVisual)
    {
        this._crossingLines = new Dictionary<int, CrossingLineItem>();
        this._drawPanel = drawPanel;
        this._controlsContrainer = controlsContrainer;
        this._drawingVisual = drawingVisual;
        // Subscribed here and unsubscribed in Dispose.
        this._controlsContrainer.SizeChanged += this.ControlsContrainerSizeChanged;
        this._drawPanel.AddVisual(this._drawingVisual);
        this._crossingLines.Clear();
    }

    public override void SetCurrentEvent(CameraLineCrossingDetectionEvent ev)
    {
        // RenderOpen replaces the visual's previous content, so every stored line is redrawn, not
        // only the one named by this event.
        var dc = this._drawingVisual.RenderOpen();
        try
        {
            // A fresh item is built from the event for the current panel, but it is stored only
            // when its id is new, so existing lines keep their geometry and active state.
            var crossingLine = ConvertToScreenLine(ev, this._drawPanel);
            if (!this._crossingLines.ContainsKey(crossingLine.Id))
            {
                // New lines start inactive, which also creates the Pen and Label the drawing loop
                // needs.
                crossingLine.SetActive(false);
                this._crossingLines[crossingLine.Id] = crossingLine;
            }

            // Setup events only register lines; other detection events also change which lines are
            // shown as active.
            var currentVisualEvent = ev as CameraLineCrossingVisualizerSetupEvent;
            if (currentVisualEvent == null)
                this.RefreshDrawing(ev);

            foreach (var lineData in this._crossingLines.Values)
            {
                dc.DrawLine(lineData.LinePen, lineData.Point1, lineData.Point2);
                dc.DrawText(lineData.Label, lineData.Point1);
            }
        }
        finally
        {
            // Closing in finally commits the drawing context even if conversion or the dictionary
            // lookup throws.
            dc.Close();
        }
    }

    public override void Dispose()
    {
        this._controlsContrainer.SizeChanged -= this.ControlsContrainerSizeChanged;
    }

    private void ControlsContrainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!(sender is Panel))
            return;

        // The visual is removed with the panel's other visuals and added back before being
        // redrawn.
        this._drawPanel.ClearVisual();
        this._drawPanel.AddVisual(this._drawingVisual);

        using (var dc = this._drawingVisual.RenderOpen())
            foreach (var lineData in this._crossingLines.Values)
            {
                // Each line is rescaled from the panel size it was last computed for, and that new
                // size becomes its reference for the next resize.
                this.RecalculatePosition(lineData);
                dc.DrawLine(lineData.LinePen, lineData.Point1, lineData.Point2);
                dc.DrawText(lineData.Label, lineData.Point1);
            }
    }

    private void RecalculatePosition(CrossingLineItem line)
    {
        // Each coordinate is mapped from the range 0 to the stored reference size onto 0 to the
        // current panel size, X against width and Y against height.
        var x1 = ScaleValue(line.Point1.X, 0, line.ReferenceWidth, 0, this._drawPanel.PanelWidth);
        var y1 = ScaleValue(line.Point1.Y, 0, line.ReferenceHeight, 0, this._drawPanel.PanelHeight);

        var x2 = ScaleValue(line.Point2.X, 0, line.ReferenceWidth, 0, this._drawPanel.PanelWidth);
        var y2 = ScaleValue(line.Point2.Y, 0, line.ReferenceHeight, 0, this._drawPanel.PanelHeight);

        var point1 = new Point(x1, y1);
        var point2 = new Point(x2, y2);

        line.SetGeometry(point1, point2, this._drawPanel.PanelWidth, this._drawPanel.PanelHeight);
    }

    private void RefreshDrawing(CameraLineCrossingDetectionEvent ev)
    {
        // An active event marks only its own line red; an inactive one resets every stored line to
        // blue. ev.LineId must already be a key, since the indexer throws otherwise.
        if (ev.IsActive)
        {
            this._crossingLines[ev.LineId].SetActive(true);
        }
        else
        {
            foreach (var crossingLine in this._crossingLines.Values) crossingLine.SetActive(false);
        }
    }
}

public class CrossingLineItem
{
    /// <summary>
    /// The reference width and height record the panel size the points were computed for; both
    /// default to 0.
    /// </summary>
    public CrossingLineItem(int id, Point point1, Point point2, double initialCanvasWidth = 0.0,
        double initialCanvasHeight = 0.0)
    {
        this.Id = id;
        this.Point1 = point1;
        this.Point2 = point2;
        this.ReferenceWidth = initialCanvasWidth;
        this.ReferenceHeight = initialCanvasHeight;
    }

    public int Id { get; }

    public Point Point1 { get; private set; }

    public Point Point2 { get; private set; }

    public double ReferenceWidth { get; private set; }

    public double ReferenceHeight { get; private set; }

    public Pen LinePen { get; private set; }

    public FormattedText Label { get; private set; }

    /// <summary>
    /// LinePen and Label stay null until the first call, so a state must be set before drawing. Red
    /// marks an active line and blue an inactive one; the label is the line id in Verdana at size
    /// 20.
    /// </summary>
    public void SetActive(bool state)
    {
        var textColor = state ? Brushes.Red : Brushes.Blue;
        this.Label = new FormattedText(this.Id.ToString(), System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, new Typeface("Verdana"), 20, textColor);
        this.LinePen = new Pen(textColor, 2.0);
    }

    /// <summary>
    /// Called after rescaling, so the next resize scales from these points and this size.
    /// </summary>
    public void SetGeometry(Point point1, Point point2, double width, double height)
    {
        this.Point1 = point1;
        this.Point2 = point2;
        this.ReferenceWidth = width;
        this.ReferenceHeight = height;
    }
}
