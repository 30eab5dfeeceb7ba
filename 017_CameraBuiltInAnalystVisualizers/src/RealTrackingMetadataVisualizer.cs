/*
 * Shows live object tracking for a camera: in archive mode, Initialize, ProcessEvent and Clear do
 * nothing. Initialize takes the visualizer params, or defaults when they have another type, adds a
 * Tracking menu with two checkable items, and creates a TrackingMetadataRenderer on the plugin's
 * DrawingVisual. Alarm events mark an object id to be drawn red. Metadata events replace that
 * object's latest event, extend its trajectory and trigger a redraw. The renderer also redraws
 * every 2 seconds on a timer and drops objects whose last event is older than 2 seconds. The menu
 * handlers write to the same params object that the renderer reads on every redraw.
 */
using System;
using GUISDK.Controls;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Analysts.TrackingMetadata;
using CameraBuiltInAnalystVisualizers.RealtimeTrackingMetadataVisualizer;
using GUISDK.Helpers;
using PointF = System.Drawing.PointF;

internal class TrackingVisualizerPlugin : PluginVisualiser {
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();
    /// <summary>
    /// This one instance is shared with the renderer, so a menu toggle takes effect at the next
    /// redraw without rebuilding anything.
    /// </summary>
    private RealtimeTrackingVisualizerParams _realtimeTrackingVisualizerParams;
    private TrackingMetadataRenderer _drawingContext;
    private MenuAction _drawTrajectoriesMenuItem;
    private MenuAction _drawObjectAreasMenuItem;
    public TrackingVisualizerPlugin(Guid moduleId) : base(moduleId) {
    }
    [Pure]
    public override DrawingVisual RenderVisual { get {
        return _drawingVisual; }
    }
    public override void Initialize(Guid cameraId, IPluginClientToolSet pluginClientToolSet,
        IPluginVisualizerSet visualizerSet) {
        base.Initialize(cameraId, pluginClientToolSet, visualizerSet);
        if (ArchiveMode) {
            return;
        }
        PluginVisualizerParams p = visualizerSet.VisualizeParams;
        _realtimeTrackingVisualizerParams = p.ParamsRef as RealtimeTrackingVisualizerParams ??
                                            new RealtimeTrackingVisualizerParams();
        AddTrackingMetadataMenus();
        // A repeated Initialize disposes the earlier renderer, which stops its timer and unhooks
        // its size handler before the replacement is created.
        _drawingContext?.Dispose();
        _drawingContext = new TrackingMetadataRenderer(DrawPanel, ControlsContrainer, _drawingVisual,
            _realtimeTrackingVisualizerParams);
    }
    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm) {
        if (ArchiveMode) {
            return;
        }
        try {
            // The alarm check comes before the metadata check, so an alarm-only event still marks
            // its object. The red pen shows at the next redraw from a later event or a timer tick.
            var trackingEvent = rawEvent as CameraBuiltInTrackingAlarmEvent;
            if (trackingEvent != null) {
                _drawingContext.MarkAlarm(trackingEvent.ObjectId);
            }
            var trackingMetadataEvent = rawEvent as CameraBuiltInTrackingMetadataEvent;
            if (trackingMetadataEvent == null) {
                return;
            }
            _drawingContext.UpdateTrackingEvent(trackingMetadataEvent);
        }
        catch (Exception e) {
            ErrorLogger.Error(e, "Error while visualizing tracking metadata event");
        }
    }
    public override void Clear() {
        if (!ArchiveMode) {
            _drawingContext?.ClearVisualContent();
        }
    }
    private void DrawTrajectoriesHandler(object obj) {
        // The new check state is read from the menu item itself and not from the command
        // parameter.
        _realtimeTrackingVisualizerParams.IsDrawingTrajectories = ((MenuItem) _drawTrajectoriesMenuItem).IsChecked;
    }
    private void DrawObjectAreasHandler(object obj) {
        _realtimeTrackingVisualizerParams.IsDrawingObjectAreas = ((MenuItem) _drawObjectAreasMenuItem).IsChecked;
    }
    private void AddTrackingMetadataMenus() {
        _drawTrajectoriesMenuItem = new MenuAction(null) {
            IsCheckable = true,
            Header = Localizer.GetString("Plugins.Cameras.Analysts.Visualizers.DrawingTrajectories"),
            IsChecked = _realtimeTrackingVisualizerParams.IsDrawingTrajectories,
            Command = new RelayCommand(DrawTrajectoriesHandler)
        };
        _drawObjectAreasMenuItem = new MenuAction(null) {
            IsCheckable = true,
            Header = Localizer.GetString("Plugins.Cameras.Analysts.Visualizers.DrawingObjectAreas"),
            IsChecked = _realtimeTrackingVisualizerParams.IsDrawingObjectAreas,
            Command = new RelayCommand(DrawObjectAreasHandler)
        };
        var trackingMenu = new MenuAction(3, int.MaxValue - 1, null) {
            Header = Localizer.GetString("Plugins.Cameras.Analysts.Visualizers.Tracking"),
            IsPlugin = true
        };
        trackingMenu.Items.Add(_drawTrajectoriesMenuItem);
        trackingMenu.Items.Add(_drawObjectAreasMenuItem);
        RegisterPluginMenuAction(trackingMenu);
    }
}

/// <summary>
/// Keeps the newest metadata event and a trajectory of centres of gravity for each object id, and
/// redraws them all into one DrawingVisual. An object expires 2 seconds after its last event.
/// </summary>
internal class TrackingMetadataRenderer : IDisposable {
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;
    private readonly Canvas _parentCanvas;
    private readonly System.Timers.Timer _updateTimer;
    /// <summary>
    /// Keys are added together with _events and removed together with them, so Update can index
    /// this dictionary by any key of _events.
    /// </summary>
    private readonly Dictionary<int, List<PointF>> _trajectories = new Dictionary<int, List<PointF>>();
    private readonly Dictionary<int, CameraBuiltInTrackingMetadataEvent> _events = new Dictionary<int, CameraBuiltInTrackingMetadataEvent>();
    /// <summary>
    /// MarkAlarm can add an id more than once, and RemoveAll removes all of its copies when the
    /// object expires.
    /// </summary>
    private readonly List<int> _alarmObject = new List<int>();
    private static readonly Pen _greenPen = new Pen(Brushes.Green, 2.0);
    private static readonly Pen _redPen = new Pen(Brushes.Red, 2.0);
    private static readonly Pen _bluePen = new Pen(Brushes.Blue, 1.0);
    /// <summary>
    /// Serves both as the timer interval and as the age after which an object's last event is
    /// discarded.
    /// </summary>
    private static readonly TimeSpan _drawLifeTime = TimeSpan.FromSeconds(2);
    private readonly RealtimeTrackingVisualizerParams _realtimeTrackingVisualizerParams;
    public TrackingMetadataRenderer(IDrawingPanel drawingPanel, Canvas canvas, DrawingVisual drawingVisual, RealtimeTrackingVisualizerParams realtimeTrackingVisualizerParams) {
        _parentCanvas = canvas;
        _drawingPanel = drawingPanel;
        _drawingVisual = drawingVisual;
        _realtimeTrackingVisualizerParams = realtimeTrackingVisualizerParams;
        _parentCanvas.SizeChanged += OnSizeChanged;
        _drawingPanel.AddVisual(_drawingVisual);
        // AutoReset makes the timer fire every 2 seconds until Dispose, so expired objects vanish
        // even when no new events arrive.
        _updateTimer = new System.Timers.Timer(_drawLifeTime.TotalMilliseconds) {
            AutoReset = true
        };
        _updateTimer.Elapsed += UpdateTimerOnElapsed;
        _updateTimer.Start();
    }
    public void UpdateTrackingEvent(CameraBuiltInTrackingMetadataEvent e) {
        // Events with an empty outline are ignored entirely: nothing is stored, no trajectory
        // point is added and nothing is redrawn.
        if (e.AreaNormalizedPoints.Count == 0) {
            return;
        }
        int objectId = e.ObjectId;
        bool containsObjectId = _events.ContainsKey(objectId);
        PointF currentCenterOfGravity = e.CenterOfGravity;
        if (containsObjectId) {
            _events[objectId] = e;
        }
        else {
            _events.Add(objectId, e);
            _trajectories.Add(objectId, new List<PointF>());
        }
        if (IsTrajectoryPointUnique(objectId, currentCenterOfGravity)) {
            _trajectories[objectId].Add(currentCenterOfGravity);
        }
        Update();
    }
    public void MarkAlarm(int objectId) {
        _alarmObject.Add(objectId);
    }
    public void ClearVisualContent() {
        // Only the visual is emptied. Stored events remain, so the next event or timer tick draws
        // them again if they have not expired.
        _drawingVisual.RenderOpen().Close();
    }
    public void Dispose() {
        _updateTimer.Elapsed -= UpdateTimerOnElapsed;
        _updateTimer.Dispose();
        _parentCanvas.SizeChanged -= OnSizeChanged;
    }
    /// <summary>
    /// Unlike the area renderer, this handler does not redraw. Positions use the new size from the
    /// next Update.
    /// </summary>
    private void OnSizeChanged(object sender, SizeChangedEventArgs e) {
        var panel = sender as Panel;
        if (panel == null) {
            return;
        }
        _drawingPanel.ClearVisual();
        _drawingPanel.AddVisual(_drawingVisual);
    }
    private void UpdateTimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs) {
        // The timer raises Elapsed on a thread-pool thread, so Update goes through
        // Invoking.InvokeIfRequired instead of being called directly.
        Invoking.InvokeIfRequired(Update);
    }
    private void RemoveObsoleteObjects() {
        var removingObjectIds = new List<int>();
        foreach (var e in _events) {
            // EventTime is compared with DateTime.UtcNow. An event at time t is kept while t plus
            // 2 seconds is at or after now.
            if (e.Value.EventTime + _drawLifeTime >= DateTime.UtcNow) {
                continue;
            }
            removingObjectIds.Add(e.Value.ObjectId);
        }
        // Ids are collected first and removed in a second pass because removing from a dictionary
        // while enumerating it throws.
        foreach (int objectId in removingObjectIds) {
            _events.Remove(objectId);
            _trajectories.Remove(objectId);
            _alarmObject.RemoveAll(id => id == objectId);
        }
    }
    private void Update() {
        // Pruning runs before drawing, so expired objects are never rendered.
        RemoveObsoleteObjects();
        using (DrawingContext context = _drawingVisual.RenderOpen()) {
            foreach (var item in _events) {
                int objectId = item.Key;
                CameraBuiltInTrackingMetadataEvent metadataEvent = item.Value;
                Pen pen = _alarmObject.Contains(metadataEvent.ObjectId) ? _redPen : _greenPen;
                if (_realtimeTrackingVisualizerParams.IsDrawingObjectAreas) {
                    DrawFigure(metadataEvent.AreaNormalizedPoints, context, pen, true);
                }
                List<PointF> trajectory = _trajectories[objectId];
                if (_realtimeTrackingVisualizerParams.IsDrawingTrajectories) {
                    DrawFigure(trajectory, context, _bluePen);
                }
            }
        }
    }
    /// <summary>
    /// With no points, the start stays at (0,0) and the figure has no segments. With one point,
    /// only the start is set.
    /// </summary>
    private void DrawFigure(IList<PointF> points, DrawingContext context, Pen pen, bool isClosed = false) {
        Point startPoint = new Point();
        var lineSegments = new List<LineSegment>();
        for (int i = 0; i < points.Count; i++) {
            PointF normalizedPoint = points[i];
            double x = normalizedPoint.X * _drawingPanel.PanelWidth;
            double y = normalizedPoint.Y * _drawingPanel.PanelHeight;
            if (i == 0) {
                startPoint = new Point(x, y);
                continue;
            }
            var lineSegment = new LineSegment(new Point(x, y), true);
            lineSegments.Add(lineSegment);
        }
        var pathFigure = new PathFigure(startPoint, lineSegments, isClosed);
        var pathGeometry = new PathGeometry(new[] { pathFigure });
        context.DrawGeometry(null, pen, pathGeometry);
    }
    /// <summary>
    /// Filtering begins only once two points are stored, so the first two are always added. For
    /// example, a previous point of (0.50, 0.50) and a current point of (0.505, 0.505) are about
    /// 0.0071 apart, so the current point is skipped, while (0.51, 0.51) is about 0.0141 apart and
    /// is added.
    /// </summary>
    private bool IsTrajectoryPointUnique(int objectId, PointF currentPoint) {
        bool shouldAdd = true;
        if (_trajectories[objectId].Count > 1) {
            PointF previousPoint = _trajectories[objectId].LastOrDefault();
            const double smallMovementEpsilon = 0.01d;
            double distance = Math.Sqrt((currentPoint.X - previousPoint.X) * (currentPoint.X - previousPoint.X)
                                        + (currentPoint.Y - previousPoint.Y) * (currentPoint.Y - previousPoint.Y));
            shouldAdd = distance > smallMovementEpsilon;
        }
        return shouldAdd;
    }
}
