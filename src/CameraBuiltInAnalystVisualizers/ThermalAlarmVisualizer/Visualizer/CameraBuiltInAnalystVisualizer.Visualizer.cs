/*
 * Draws the alarm-zone rectangle of camera thermal alarm events over the video panel.
 * ThermalAlarmVisualiser takes raw events in ProcessEvent, keeps only
 * CameraBuiltInThermalAlarmEvent, and hands them to a renderer picked in Initialize from
 * ArchiveMode. The live renderer draws at once and clears after one quiet second. The archive
 * renderer stores the latest event and draws it when the panel reports a shown archive frame. Both
 * renderers draw into the visualiser's single DrawingVisual, and a checkable menu item bound to
 * the persisted params decides whether live events are drawn.
 */
using System;
using GUISDK.Controls;

using Gardalor;
using Gardalor.GUI;
using Gardalor.RealTimeFrameProviding;

using Basic;
using Basic.Device;
using Basic.Device.Analysts;
using Basic.Device.Analysts.Events;

using CameraBuiltInAnalystVisualizers.ThermalAlarmVisualizer.Visualizer;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using System.Threading.Tasks;
using System.Diagnostics;


namespace CameraBuiltInAnalystVisualizers.ThermalAlarmVisualizer.Visualizer
{
    /// <summary>
    /// Holds the show-alarm-zone toggle. The instance lives in VisualizeParams.ParamsRef, so the
    /// visualiser reads and writes the very object the host keeps.
    /// </summary>
    [Serializable]
    [GardalorSerializable]
    internal class ThermalAlarmVisualizerParams
    {
        private bool _isAlarmZoneDrawingEnabled;
        
        public bool IsAlarmZoneDrawingEnabled
        {
            get { return _isAlarmZoneDrawingEnabled; }
            set { _isAlarmZoneDrawingEnabled = value; }
        }
    }
}

public class ThermalAlarmVisualiser : PluginVisualiser
{
    /// <summary>
    /// One visual per visualiser. It is exposed through RenderVisual and shared with whichever
    /// renderer is current.
    /// </summary>
    private readonly DrawingVisual _drawingVisual = new DrawingVisual();

    private AlarmEventRenderer _renderer;
    private ThermalAlarmVisualizerParams _params;
    private MenuAction _showAlarmZoneMenuAction;

    public ThermalAlarmVisualiser(Guid id) : base(id)
    {
    }
    
    public override DrawingVisual RenderVisual
    {
        get { return this._drawingVisual; }
    }

    public override void Initialize(Guid channelId, IPluginClientToolSet toolSet, IPluginVisualizerSet visualizerSet)
    {
        base.Initialize(channelId, toolSet, visualizerSet);

        // Disposing the old renderer first removes its panel and container event handlers, so
        // calling Initialize again does not leave two renderers drawing.
        _renderer?.Dispose();
        if (ArchiveMode)
        {
            _renderer = new ArchiveAlarmRenderer(DrawPanel, ControlsContrainer, _drawingVisual);
        }
        else
        {
            _renderer = new LiveAlarmRenderer(DrawPanel, ControlsContrainer, _drawingVisual);
        }
        
        // On first use a new params object is created. Its flag defaults to false, so live zone
        // drawing stays off until the menu item is checked.
        if (visualizerSet.VisualizeParams.ParamsRef == null)
        {
            visualizerSet.VisualizeParams.ParamsRef = new ThermalAlarmVisualizerParams();
        }
        _params = (ThermalAlarmVisualizerParams)visualizerSet.VisualizeParams.ParamsRef;
        
        // The item starts checked or unchecked from the stored flag. Its command copies the item's
        // new checked state back into the params.
        _showAlarmZoneMenuAction = new MenuAction(SDKCommon.Menu.Plugins, int.MaxValue - 1)
        {
            IsPlugin = true,
            IsCheckable = true,
            IsChecked = _params.IsAlarmZoneDrawingEnabled,
            Header = Localizer.Localize("Plugins.Cameras.Analysts.Visualizers.ShowAlarmZone"),
            Command = new RelayCommand(OnShowAlarmZoneCommand)
        };
        RegisterPluginMenuAction(_showAlarmZoneMenuAction);
    }

    public override void Release()
    {
        _renderer?.Dispose();
        base.Release();
    }

    public override void Clear()
    {
    }

    public override void ProcessEvent(Guid channelId, RawEvent rawEvent, bool isAlarm)
    {
        try
        {
            // Live events are dropped while the toggle is off. In archive mode every thermal event
            // is forwarded regardless of the toggle.
            if (!ArchiveMode && !_params.IsAlarmZoneDrawingEnabled)
                return;
            
            if (!(rawEvent is CameraBuiltInThermalAlarmEvent myRawEvent))
                return;

            _renderer.HandleEvent(myRawEvent);
        }
        catch (Exception ex)
        {
            // Any failure is logged and swallowed so a bad event does not propagate to the host.
            PluginLog.LogException2(ex, "Error while visualizing thermal alarm event");
        }
    }

    private void UpdateAlarmZoneDrawingSetting()
    {
        // The cast treats the MenuAction as a MenuItem. By the time the command runs, a checkable
        // item has already flipped IsChecked, so this stores the new state.
        _params.IsAlarmZoneDrawingEnabled = ((System.Windows.Controls.MenuItem)_showAlarmZoneMenuAction).IsChecked;
    }

    private void OnShowAlarmZoneCommand(object obj)
    {
        UpdateAlarmZoneDrawingSetting();
    }
}

internal abstract class AlarmEventRenderer : IDisposable
{
    /// <summary>
    /// One static red 2-pixel pen is shared by both renderers.
    /// </summary>
    protected static readonly Pen AlarmPen = new Pen(Brushes.Red, 2.0);

    public abstract void Dispose();

    public abstract void HandleEvent(CameraBuiltInThermalAlarmEvent rawEvent);
}

internal class ArchiveAlarmRenderer : AlarmEventRenderer
{
    private readonly System.Windows.Controls.Canvas _container;
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;
    /// <summary>
    /// It is volatile because WaitForEventAsync reads it across awaits. Setting it ends the polling
    /// loop early.
    /// </summary>
    private volatile bool _isDisposed = false;
    
    /// <summary>
    /// It is never reset, so after the first event every later archive frame reuses the latest
    /// stored event.
    /// </summary>
    private CameraBuiltInThermalAlarmEvent _lastEvent;

    public ArchiveAlarmRenderer(IDrawingPanel drawingPanel, System.Windows.Controls.Canvas container, DrawingVisual drawingVisual)
    {
        this._container = container;
        this._drawingPanel = drawingPanel;
        this._drawingVisual = drawingVisual;

        this._drawingPanel.ArchiveFrameVisualized += this.OnArchiveFrameVisualized;

        this._container.SizeChanged += this.OnContainerSizeChanged;
        this._drawingPanel.AddVisual(this._drawingVisual);
    }

    private void OnContainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var containerSender = (System.Windows.Controls.Panel)sender;
        if (containerSender == null)
            return;

        this._drawingPanel.ClearVisual();
        this._drawingPanel.AddVisual(this._drawingVisual);
    }

    public override void Dispose()
    {
        this._isDisposed = true;
        this._drawingPanel.ArchiveFrameVisualized -= this.OnArchiveFrameVisualized;
        
        this._container.SizeChanged -= this.OnContainerSizeChanged;
    }

    public override void HandleEvent(CameraBuiltInThermalAlarmEvent rawEvent)
    {
        this._lastEvent = rawEvent;
    }

    /// <summary>
    /// async void handler: exceptions are caught inside because none can reach a caller. It waits
    /// for an event, asks the panel whether that event's time fits the shown frame, and clears the
    /// drawing if not or draws it if so.
    /// </summary>
    private async void OnArchiveFrameVisualized()
    {
        try
        {
            var myRawEvent = await this.WaitForEventAsync();
            if (myRawEvent == null)
                return;

            if (!this._drawingPanel.IsNeedVisualizeEvent(myRawEvent.EventTime))
            {
                GUISDK.Helpers.Invoking.InvokeIfRequired(this.ClearVisual);
                return;
            }

            this.DrawAlarmZone(myRawEvent);
        }
        catch (Exception ex)
        {
            PluginLog.LogException2(ex, "Error while handling crossing line detection archive event");
        }
    }

    private void DrawAlarmZone(CameraBuiltInThermalAlarmEvent rawEvent)
    {
        // DrawingVisual belongs to the UI thread, and this code may run after awaits, so drawing
        // is marshalled there.
        GUISDK.Helpers.Invoking.InvokeIfRequired(() =>
        {
            try
            {
                using (var drawingContext = this._drawingVisual.RenderOpen())
                {
                    // Zone values are scaled by panel size as fractions. For example, left 0.25
                    // and width 0.5 on an 800-wide panel give x 200 and width 400.
                    var left = rawEvent.AlarmZoneLeft * this._drawingPanel.PanelWidth;
                    var top = rawEvent.AlarmZoneTop * this._drawingPanel.PanelHeight;
                    var width = rawEvent.AlarmZoneWidth * this._drawingPanel.PanelWidth;
                    var height = rawEvent.AlarmZoneHeight * this._drawingPanel.PanelHeight;
                    
                    var rect = new Rect(left, top, width, height);
                    // A null brush draws only the outline.
                    drawingContext.DrawRectangle(null, AlarmEventRenderer.AlarmPen, rect);
                }
            }
            catch (Exception ex)
            {
                PluginLog.LogException2(ex, "Error while drawing crossing line detection archive event");
            }
        });
    }

    /// <summary>
    /// Polls every 300 ms for at most 3000 ms, which is about ten checks. It returns at once if an
    /// event is already stored, and returns null when nothing arrived or the renderer was disposed.
    /// </summary>
    private async Task<CameraBuiltInThermalAlarmEvent> WaitForEventAsync()
    {
        var stopWatch = Stopwatch.StartNew();
        
        while (!this._isDisposed && this._lastEvent == null && stopWatch.ElapsedMilliseconds < 3000)
        {
            await Task.Delay(300);
        }
        
        return this._lastEvent;
    }

    private void ClearVisual()
    {
        this._drawingPanel.ClearVisual();
        // Opening and closing a render context empties the visual before it is put back on the
        // panel.
        this._drawingVisual.RenderOpen().Close();
        this._drawingPanel.AddVisual(this._drawingVisual);
    }
}

internal class LiveAlarmRenderer : AlarmEventRenderer
{
    private readonly System.Windows.Controls.Canvas _container;
    private readonly IDrawingPanel _drawingPanel;
    private readonly DrawingVisual _drawingVisual;

    private readonly DispatcherTimer _clearTimer;

    public LiveAlarmRenderer(IDrawingPanel drawingPanel, System.Windows.Controls.Canvas container, DrawingVisual drawingVisual)
    {
        this._drawingPanel = drawingPanel;
        this._container = container;
        this._drawingVisual = drawingVisual;

        this._container.SizeChanged += this.OnContainerSizeChanged;
        this._drawingPanel.AddVisual(this._drawingVisual);

        // This constructor overload starts the timer immediately. The first tick only clears an
        // already empty visual and stops the timer.
        this._clearTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), SDKCommon.DefaultPluginDispatcherPriority, this.OnClearTimerTick, Application.Current.Dispatcher);
    }

    public override void HandleEvent(CameraBuiltInThermalAlarmEvent rawEvent)
    {
        // RenderOpen discards earlier content, so each event replaces the rectangle. Restarting
        // the timer keeps it visible until one second passes with no new event; for example,
        // events every 0.5 s never let it clear.
        using (var drawingContext = this._drawingVisual.RenderOpen())
        {
            this._clearTimer.Stop();

            var left = rawEvent.AlarmZoneLeft * this._drawingPanel.PanelWidth;
            var top = rawEvent.AlarmZoneTop * this._drawingPanel.PanelHeight;
            var width = rawEvent.AlarmZoneWidth * this._drawingPanel.PanelWidth;
            var height = rawEvent.AlarmZoneHeight * this._drawingPanel.PanelHeight;
            
            var rect = new Rect(left, top, width, height);
            drawingContext.DrawRectangle(null, AlarmEventRenderer.AlarmPen, rect);

            this._clearTimer.Start();
        }
    }

    public override void Dispose()
    {
        this._container.SizeChanged -= this.OnContainerSizeChanged;
    }

    private void ClearDrawing()
    {
        // An empty render block wipes the visual's content.
        using (this._drawingVisual.RenderOpen())
        {
        }
    }

    private void OnContainerSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var containerSender = (System.Windows.Controls.Panel)sender;
        if (containerSender == null)
            return;

        // The rectangle was computed for the old panel size, so it is cleared and the next event
        // redraws it at the new size.
        this.ClearDrawing();
        
        this._drawingPanel.ClearVisual();
        this._drawingPanel.AddVisual(this._drawingVisual);
    }

    private void OnClearTimerTick(object sender, EventArgs eventArgs)
    {
        (sender as DispatcherTimer)?.Stop();
        // The timer is stopped first so it fires once per burst of events.
        this.ClearDrawing();
    }
}

public static partial class PluginLog
{
    /// <summary>
    /// The logger is assigned by ThermalAlarmsPlugin.Initialize. Each method here uses a null
    /// check, so logging before that is silently skipped.
    /// </summary>
    public static IMcLogger Logger;

    public static void LogException2(Exception ex, string message)
    {
        Logger?.LogException(ex, message);
    }

    public static void LogError2(string message)
    {
        Logger?.LogError(message);
    }

    public static void LogDebug2(string message)
    {
        Logger?.LogDebug(message);
    }

    public static void LogInfo2(string message)
    {
        Logger?.LogInfo(message);
    }
}
