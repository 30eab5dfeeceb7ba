/*
 * Keeps the latest mouse-drag and wheel deltas and, on each ApplyMode call, adds them to the angle
 * or zoom fields of the settings block chosen by the current mode. SetDrag and SetZoom arm an
 * input and ClearDrag and ClearZoom disarm it. The deltas are not used up, so every ApplyMode call
 * adds the same step again until the input is cleared.
 */
using FishEye;

class FishEyeMotionApplier
{
    public const double DragSensitivity = 20;
    public const double AdjustParamsDivider = 1500;
    private bool _isControlledByMouse;
    private bool _isControlledByMouseWheel;
    private int _deltaX;
    private int _deltaY;
    private int _deltaZoom;

    public void ApplyMode(FishEyeVisualisatorSettings settings)
    {
        switch (settings.Mode)
        {
            case FishEyeVisMode.VirtualPtz:
                ApplyPtz(settings.PtzSettings);
                break;
            case FishEyeVisMode.DoublePanorama:
                ApplyPanDrag(settings.PanoramaSettings);
                break;
            case FishEyeVisMode.QuadView:
                ApplyPanDrag(settings.QuadSettings);
                break;
            default:
                break;
        }
    }

    public void SetDrag(int dx, int dy)
    {
        _isControlledByMouse = true;
        _deltaX = dx;
        _deltaY = dy;
    }

    public void ClearDrag()
    {
        _isControlledByMouse = false;
        _deltaX = 0;
        _deltaY = 0;
    }

    public void SetZoom(int delta)
    {
        _isControlledByMouseWheel = true;
        _deltaZoom = delta;
    }

    public void ClearZoom()
    {
        _isControlledByMouseWheel = false;
        _deltaZoom = 0;
    }

    private void ApplyPanDrag(BaseDewarpParams settings)
    {
        if (_isControlledByMouse)
        {
            settings.Phi = settings.Phi + _deltaX / DragSensitivity;
        }
    }

    private void ApplyPtz(VirtualPtzSettings settings)
    {
        if (_isControlledByMouse)
        {
            // In PTZ mode drag steps are scaled by the current Zoom, so the same mouse delta turns
            // the view further at a larger Zoom; for example, dx 40 with Zoom 0.5 adds 40 / 20 *
            // 0.5 = 1 to Phi.
            settings.IncorrectTheta = settings.IncorrectTheta + _deltaY / DragSensitivity * settings.Zoom;
            settings.Phi = settings.Phi + _deltaX / DragSensitivity * settings.Zoom;
        }
        if (_isControlledByMouseWheel)
        {
            // The wheel delta is subtracted, so a positive delta lowers IncorrectZoom; a delta of
            // 120 lowers it by 0.08.
            settings.IncorrectZoom = settings.IncorrectZoom - _deltaZoom / AdjustParamsDivider;
        }
    }
}
