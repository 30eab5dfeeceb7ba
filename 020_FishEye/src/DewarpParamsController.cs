/*
 * Holds pending pixel drag offsets and zoom steps and adds them into the dewarp parameters of the
 * current visualisation mode. SetOffset and SetZoom store a value and turn on its flag. Apply then
 * switches on the settings' Mode and adds the stored deltas to that mode's parameter object,
 * converting pixels to degrees at 20 per degree and zoom steps at 1500 per unit. The stored values
 * stay in force until ResetOffset or ResetZoom, so each Apply call in between adds them again.
 * ShiftView ignores the stored values and adds the given angles to both the PTZ and wall PTZ
 * settings.
 */
using FishEye;
using FishEye.Client.Visualisator.VisualisatorSettings;

internal class DewarpParamsController
{
    public const double PixelsPerDegree = 20;
    public const double ZoomPixelScale = 1500;

    public void Apply(FishEyeVisualisatorSettings visualisatorSettings)
    {
        // Modes without a case, such as Original, leave the settings untouched; each
        // ChangePhiTheta call binds to the overload that matches the static type of its settings
        // property.
        switch (visualisatorSettings.Mode)
        {
            case FishEyeVisMode.VirtualPtz:
                ChangePhiTheta(visualisatorSettings.PtzSettings);
                break;
            case FishEyeVisMode.CircularPanorama:
                ChangePhiTheta(visualisatorSettings.PtzSettings);
                break;
            case FishEyeVisMode.DoublePanorama:
                ChangePhiTheta(visualisatorSettings.PanoramaSettings);
                break;
            case FishEyeVisMode.WallPanorama:
                ChangeTheta(visualisatorSettings.WallPanoramaSettings);
                break;
            case FishEyeVisMode.QuadView:
                ChangePhiTheta(visualisatorSettings.QuadSettings);
                break;
            case FishEyeVisMode.WallPtz:
                ChangeLatLon(visualisatorSettings.WallPtzSettings);
                break;
        }
    }

    private bool _metricwiseZooming;
    private bool _midpointZooming;
    private int _dx, _dy;
    private int _changeZoomValue;

    #region Zooming functions
    public void SetOffset(int dx, int dy)
    {
        _metricwiseZooming = true;
        this._dx = dx;
        this._dy = dy;
    }

    public void ResetOffset()
    {
        _metricwiseZooming = false;
        _dx = 0;
        _dy = 0;
    }

    public void SetZoom(int zoomValue)
    {
        _midpointZooming = true;
        _changeZoomValue = zoomValue;
    }

    public void ResetZoom()
    {
        _midpointZooming = false;
        _changeZoomValue = 0;
    }

    public void ShiftView(FishEyeVisualisatorSettings visualisatorSettings, double diffTheta, double diffPhi)
    {
        var dewarpParams = visualisatorSettings.PtzSettings;
        dewarpParams.Phi += diffPhi;
        dewarpParams.IncorrectTheta += diffTheta;

        var wallParams = visualisatorSettings.WallPtzSettings;
        wallParams.Longitude += diffPhi;
        wallParams.Latitude += diffTheta;
    }
    #endregion

    #region Private methods

    private void ChangePhiTheta(BaseDewarpParams dewarpParams)
    {
        if (_metricwiseZooming)
        {
            // Ceiling mounting flips the horizontal direction: dx = 40 gives 40 / 20 = 2 degrees,
            // so Phi drops by 2 on the ceiling and rises by 2 otherwise; dy is not used here.
            var sign = (dewarpParams.CameraPosition == FishEyeCameraPosition.Ceiling
                        ? -1
                        : 1);
            dewarpParams.Phi += sign*_dx/PixelsPerDegree;
        }
    }

    private void ChangePhiTheta(VirtualPtzSettings dewarpParams)
    {
        if (_metricwiseZooming)
        {
            var sign = (dewarpParams.CameraPosition == FishEyeCameraPosition.Ceiling
                        ? -1
                        : 1);
            // Angle steps are multiplied by Zoom, so the same drag moves further at a larger Zoom
            // value; e.g. dy = 20 with Zoom 2 adds 20 / 20 * 2 = ±2 degrees.
            dewarpParams.IncorrectTheta += sign*_dy/PixelsPerDegree*dewarpParams.Zoom;
            dewarpParams.Phi += sign*_dx/PixelsPerDegree*dewarpParams.Zoom;
        }

        if (_midpointZooming)
        {
            // A positive zoom value lowers IncorrectZoom; e.g. 300 subtracts 300 / 1500 = 0.2.
            dewarpParams.IncorrectZoom -= _changeZoomValue/ZoomPixelScale;
        }
    }

    private void ChangeLatLon(WallPtzSettings wallParams)
    {
        if (_metricwiseZooming)
        {
            // Wall PTZ uses half the rate and no ceiling sign: dx = 40 adds 40 / 20 * 0.5 = 1
            // degree of Longitude.
            wallParams.Longitude += _dx/PixelsPerDegree*0.5;
            wallParams.Latitude += _dy/PixelsPerDegree*0.5;
        }

        if (_midpointZooming)
        {
            wallParams.IncorrectZoom -= _changeZoomValue/ZoomPixelScale;
        }
    }

    private void ChangeTheta(WallPanoramaSettings wallParams)
    {
        if (_metricwiseZooming)
            wallParams.IncorrectTheta += _dy/PixelsPerDegree*0.5;
    }

    #endregion
}
