/*
 * Drives moves, zoom and presets on the camera by sending each action as a query string to
 * /control/click.cgi through CgiCommandHelper. Each overridden method builds its query and hands
 * it to ExecCommand; ConfigureCapabilities calls InitLevelsRange(16) and declares zoom, continuous
 * zoom and move-to support.
 */
using System;
using Gardalor.RealTimeFrameProviding;
using System.Drawing;

class MobotixPtzControl : PtzControllerBase
{
    /// <summary>
    /// Relative move pattern, used by CgiMoveTo and, with 0 and 0, by MoveToHome.
    /// </summary>
    private const string pattern_UV = @"moverel&x={0}&y={1}";
    private const string pattern_Zo = @"zoomrel={0}";

    #region Конструкторы
    public MobotixPtzControl(ConnectionParameters conParams)
        : base(conParams)
    {
    }
    #endregion

    #region Реализация PtzControllerBase
    public override void ConfigureCapabilities()
    {
        InitLevelsRange(16);

        PtzCapabilities2.ZoomSupports = true;
        PtzCapabilities2.ContiniousZoomSupports = true;
        PtzCapabilities2.MoveToSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return Presets;
    }

    public override void SetPresetPosition(int presetNum)
    {
        // Presets 0 to 15 are sent one-based, so preset 0 becomes loadview=1; other numbers are
        // ignored.
        if (presetNum >= 0 && presetNum <= 15)
        {
            string request = string.Format("loadview={0}", presetNum + 1);
            ExecCommand(request);
        }
    }

    protected override void CgiMoveTo(int horizontal, int vertical)
    {
        string request = String.Format(pattern_UV, horizontal, vertical);
        ExecCommand(request);
    }

    protected override void MoveToHome()
    {
        string request = String.Format(pattern_UV, 0, 0);
        ExecCommand(request);
    }

    protected override void ZoomIn(int level)
    {
        string request = String.Format(pattern_Zo, level);
        ExecCommand(request);
    }

    protected override void ZoomOut(int level)
    {
        // The level is negated, so level 3 gives zoomrel=-3; StopZoom sends zoomrel=0.
        string request = String.Format(pattern_Zo, -level);
        ExecCommand(request);
    }

    protected override void StopZoom()
    {
        string request = String.Format(pattern_Zo, 0);
        ExecCommand(request);
    }

    public override void MoveTo(Point screenPoint, Size screenSize)
    {
        // The point goes out with 10 subtracted from Y: (200, 150) gives x=200&y=140.
        string request = String.Format("x={0}&y={1}", screenPoint.X, screenPoint.Y - 10);
        ExecCommand(request);
    }
    #endregion

    private void ExecCommand(string requestPostfix)
    {
        // Example: ZoomIn(2) sends /control/click.cgi?zoomrel=2.
        var cmd = string.Format("/control/click.cgi?{0}", requestPostfix);
        CgiCommandHelper.ExecuteCgiCommand(ConParams, cmd);
    }
}
