/*
 * Wraps a PTZ joystick and turns its movements and the zoom button presses into plain events.
 * Movements become PanTiltRequested, or StopRequested when both speeds are zero. Zoom presses
 * become ZoomRequested, and releases become ZoomStopped. ApplyMode limits the joystick's axes for
 * each visualisation mode. The last pan and tilt speeds are kept so that repeated stops collapse
 * into one StopRequested. Dispose unhooks the handlers and collapses the joystick.
 */
using Basic.Utils.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GUISDK.Controls;
using Gardalor;
using FishEye;
using Gardalor.GUI;

partial class JoystickControl : UserControl, IControlInput, IDisposable
{
    public event Action<int, int> PanTiltRequested;
    public event Action StopRequested;
    public event Action ZoomStopped;
    public event Action<int> ZoomRequested;

    private int _lastPanSpeed;
    private int _lastTiltSpeed;

    public JoystickControl()
    {
        InitializeComponent();
        // The joystick's own zoom panel is hidden; zoom goes through the button handlers below
        // instead.
        PtzJoystick.IsZoomPanelVisible = false;
        PtzJoystick.JoystickMove += OnJoystickMove;
        ((Control)PtzJoystick).PreviewMouseDoubleClick += OnPreviewMouseDoubleClick;
    }
    
    public void ApplyMode(FishEyeVisMode mode)
    {
        // Double panorama and quad view allow pan only, and wall panorama allows up/down only. Any
        // other mode frees both axes and shows overlayGrid.
        switch (mode) {
            case FishEyeVisMode.DoublePanorama:
            case FishEyeVisMode.QuadView:
                PtzJoystick.SetIsOnlyPan(true);
                PtzJoystick.SetIsOnlyUpDown(false);
                overlayGrid.Visibility = Visibility.Collapsed;
                break;
            case FishEyeVisMode.WallPanorama:
                PtzJoystick.SetIsOnlyPan(false);
                PtzJoystick.SetIsOnlyUpDown(true);
                overlayGrid.Visibility = Visibility.Collapsed;
                break;
            default:
                PtzJoystick.SetIsOnlyPan(false);
                PtzJoystick.SetIsOnlyUpDown(false);
                overlayGrid.Visibility = Visibility.Visible;
                break;
        }
    }

    public void Dispose()
    {
        PtzJoystick.JoystickMove -= OnJoystickMove;
        ((Control)PtzJoystick).PreviewMouseDoubleClick -= OnPreviewMouseDoubleClick;
        ((UIElement)PtzJoystick).Visibility = Visibility.Collapsed;
    }
    
    private void OnPreviewMouseDoubleClick(object sender, MouseButtonEventArgs args)
    {
        // Marking the tunnelling double-click as handled stops the joystick and elements further
        // along the route from acting on it.
        args.Handled = true;
    }

    private void OnJoystickMove(object sender, EventArg<JoystickPosition> args)
    {
        int panSpeed = args.Value.X;
        int tiltSpeed = args.Value.Y;
        bool isStop = panSpeed == 0 && tiltSpeed == 0;
        bool isLastProcessedIsStop = _lastPanSpeed == 0 && _lastTiltSpeed == 0;

        // Example: after a release the joystick reports (0,0) twice. The first report raises
        // StopRequested and the second is dropped. Because both fields start at 0, a (0,0) that
        // arrives before any movement is dropped too.
        if (isStop && isLastProcessedIsStop) {
            _lastPanSpeed = panSpeed;
            _lastTiltSpeed = tiltSpeed;
            return;
        }
        
        if (isStop)
            StopRequested?.Invoke();
        else
            PanTiltRequested?.Invoke(panSpeed, tiltSpeed);

        // Speeds are stored only after the event is raised, so the next move is compared with what
        // was last sent.
        _lastPanSpeed = panSpeed;
        _lastTiltSpeed = tiltSpeed;
    }

    /// <summary>
    /// A non-zero value is sent on as a signed zoom request, and zero means stop.
    /// </summary>
    private void OnZoom(EventArg<int> args)
    {
        int value = args.Value;
        if (value != 0)
            ZoomRequested?.Invoke(value);
        else
            ZoomStopped?.Invoke();
    }

    private void OnZoomOutButtonUp(object sender, EventArgs args)
    {
        var mouseUpArgs = new EventArg<int>(0);
        OnZoom(mouseUpArgs);
    }

    private void OnZoomOutButtonDown(object sender, EventArgs args)
    {
        // Zoom out sends -50 and zoom in sends +50. Releasing either button sends 0, which ends in
        // ZoomStopped.
        var mouseUpArgs = new EventArg<int>(-50);
        OnZoom(mouseUpArgs);
    }

    private void OnZoomInButtonUp(object sender, EventArgs args)
    {
        var mouseUpArgs = new EventArg<int>(0);
        OnZoom(mouseUpArgs);
    }

    private void OnZoomInButtonDown(object sender, EventArgs args)
    {
        var mouseUpArgs = new EventArg<int>(50);
        OnZoom(mouseUpArgs);
    }
}
