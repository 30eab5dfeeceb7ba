/*
 * Connects two PtzControlBase button sources to the fisheye view settings. Drag and zoom events
 * store their deltas in a FishEyeMotionApplier and restart one of two 40 ms dispatcher timers.
 * Each tick applies the stored deltas to the shared settings object and raises SettingsChanged
 * with a copy of it. Close events clear the matching delta and stop its timer. Once 30 seconds
 * have passed since the last drag or zoom event, the next tick resets both inputs instead of
 * applying them.
 */
using System;
using System.Windows.Threading;
using Gardalor;
using FishEye;

class FishEyeVisDispatcherTimerUI : IDisposable
{
    public delegate void SettingsChangedHandler(FishEyeVisualisatorSettings settings);

    public event SettingsChangedHandler SettingsChanged;

    private readonly DispatcherTimer _controlTimer;
    private readonly DispatcherTimer _ptzTimer;
    private readonly FishEyeVisualisatorSettings _settings;
    private readonly FishEyeMotionApplier _motionApplier;
    private readonly PtzControlBase _visButtonsHandler;
    private readonly PtzControlBase _visButtonsHandler2;
    private static readonly TimeSpan _controlTimerInt = TimeSpan.FromMilliseconds(40);
    private static readonly TimeSpan _stopTimerInt = TimeSpan.FromSeconds(30);
    private DateTime _lastMouseDown;

    public FishEyeVisDispatcherTimerUI(FishEyeVisualisatorSettings settings, PtzControlBase visButtonsHandler, PtzControlBase visButtonsHandler2)
    {
        _motionApplier = new FishEyeMotionApplier();
        _visButtonsHandler = visButtonsHandler;
        _visButtonsHandler2 = visButtonsHandler2;

        _visButtonsHandler.PtzMouse += OnPanTiltChanged;
        _visButtonsHandler.ClosePtz += OnViewReset;
        _visButtonsHandler.PtzZoom += OnZoomChanged;
        _visButtonsHandler.CloseZoom += OnPtzStopped;
        _visButtonsHandler2.PtzMouse += OnPanTiltChanged;
        _visButtonsHandler2.ClosePtz += OnViewReset;
        _visButtonsHandler2.PtzZoom += OnZoomChanged;
        _visButtonsHandler2.CloseZoom += OnPtzStopped;

        _settings = settings;

        // Both timers tick on the dispatcher of the thread that builds this object, so their tick
        // handlers run on that thread.
        _controlTimer = new DispatcherTimer(_controlTimerInt, SDKCommon.DefaultPluginDispatcherPriority, dt_Tick, Dispatcher.CurrentDispatcher);
        _ptzTimer = new DispatcherTimer(_controlTimerInt, SDKCommon.DefaultPluginDispatcherPriority, _ptzTimer_Tick, Dispatcher.CurrentDispatcher);
    }

    public void OnPanTiltChanged(int dx, int dy)
    {
        // Stopping before Start restarts the interval, so the next tick comes a full 40 ms after
        // the latest delta.
        _controlTimer.Stop();
        _motionApplier.SetDrag(dx, dy);
        _controlTimer.Start();
        _lastMouseDown = DateTime.Now;
    }

    public void OnZoomChanged(int d)
    {
        _ptzTimer.Stop();
        _motionApplier.SetZoom(d);
        _ptzTimer.Start();
        _lastMouseDown = DateTime.Now;
    }

    public void ResetAll() { OnPtzStopped(); OnViewReset(); }

    public void OnPtzStopped()
    {
        _motionApplier.ClearZoom();
        _ptzTimer.Stop();
    }

    public void OnViewReset()
    {
        _motionApplier.ClearDrag();
        _controlTimer.Stop();
    }

    private void controlTmr()
    {
        // This limit covers a drag or zoom that is held with no further events. After 30 seconds
        // the tick clears both deltas and stops both timers without applying anything.
        if (DateTime.Now.Subtract(_lastMouseDown) > _stopTimerInt)
        {
            ResetAll();
            return;
        }
        _motionApplier.ApplyMode(_settings);
        OnChanges();
    }

    private void OnChanges()
    {
        // Copying the event to a local keeps the null check and the call on the same handler list.
        // Handlers receive a Clone() result, not _settings itself.
        SettingsChangedHandler change = SettingsChanged;
        if (change != null)
        {
            var clone = (FishEyeVisualisatorSettings)_settings.Clone();
            change(clone);
        }
    }

    /// <summary>
    /// The mode argument is not used; any mode change drops pending drag and zoom.
    /// </summary>
    public void OnModeChanged(FishEyeVisMode mode)
    {
        ResetAll();
    }

    public void Dispose()
    {
        _visButtonsHandler2.PtzMouse -= OnPanTiltChanged;
        _visButtonsHandler2.ClosePtz -= OnViewReset;
        _visButtonsHandler2.PtzZoom -= OnZoomChanged;
        _visButtonsHandler2.CloseZoom -= OnPtzStopped;
        _visButtonsHandler.PtzMouse -= OnPanTiltChanged;
        _visButtonsHandler.ClosePtz -= OnViewReset;
        _visButtonsHandler.PtzZoom -= OnZoomChanged;
        _visButtonsHandler.CloseZoom -= OnPtzStopped;
    }

    private void dt_Tick(object sender, EventArgs e)
    {
        controlTmr();
    }

    private void _ptzTimer_Tick(object sender, EventArgs e)
    {
        // While the drag timer runs, each of its ticks already applies both drag and zoom through
        // ApplyMode. The zoom timer skips its tick so the zoom delta is not applied twice per
        // interval.
        if (_controlTimer.IsEnabled)
            return;
        controlTmr();
    }
}
