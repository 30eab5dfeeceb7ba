/*
 * Acts as the virtual camera's PTZ controller. It reports every zoom, focus, light, washer and
 * wiper capability, offers all eight pan-tilt directions and returns a fixed list of preset names.
 * Each command method has an empty body and returns at once without effect. Both reporting methods
 * call the pacer before doing anything else.
 */
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;
using System.Drawing;

/// <summary>
/// для проверки
/// </summary>
class VirtualCameraPtzControl : PtzControllerBase
{
    /// <summary>
    /// Built with 200 and shared by the two reporting methods, each of which calls its
    /// _NEauaKGeY2VPeBSpk3BVxbp9rZM first.
    /// </summary>
    private readonly FramePacer _pacer = new FramePacer(200);

    public VirtualCameraPtzControl(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Особенность работы: получение данных о PTZ и Zoom возможностях теперь синхронно, при первом обращении к свойству UserConnectionParameters.PtzCapabilities. Синхронное получение этих данных и при каждом открытии сервиса также позволит не вызывать событийное получение информации о возможностях в большинстве случаев.
    /// </summary>
    public override void _Cj9oWNakF1N9vQoHHt6arr0TNUn()
    {
        _pacer._NEauaKGeY2VPeBSpk3BVxbp9rZM();

        // One chained assignment sets eleven flags to true; flags not listed keep whatever the
        // base class gave them.
        PtzCapabilities.ContiniousZoomSupports =
        PtzCapabilities.ZoomSupports =
        PtzCapabilities.ContiniousFocusSupports =
        PtzCapabilities.ManualFocusSupports =
        PtzCapabilities.AreaZoomSupports =
        PtzCapabilities.MoveToSupports =
        PtzCapabilities.HomePositionSupports =
        PtzCapabilities.AutoFocusSupports =
        PtzCapabilities.InfraredLightSupports =
        PtzCapabilities.WasherControlSupports =
        PtzCapabilities.WipersControlSupports =
            true;

        // All eight directions, the four axes and the four diagonals, are offered for continuous
        // movement.
        PtzCapabilities.SupportedContiniousMoveDirections =
            PanTiltDirection.Left |
            PanTiltDirection.LeftDown |
            PanTiltDirection.Down |
            PanTiltDirection.RightDown |
            PanTiltDirection.Right |
            PanTiltDirection.RightUp |
            PanTiltDirection.Up |
            PanTiltDirection.LeftUp;
    }

    /// <summary>
    /// Возвращает массив названий пресетов камеры
    /// </summary>
    public override string[] GetPresetsNames()
    {
        _pacer._NEauaKGeY2VPeBSpk3BVxbp9rZM();

        // A new array of 25 names is built on every call and stored in the base field, and that
        // same array is returned. A caller that edits it therefore changes the stored array until
        // the next call.
        _xkXpKUuKDkUN9QpVYfsaf2WdQ2M = new string[]
        {
            "Garage", "Door", "Street", "Hallway", "Gate", "Main entry", "Highway", "Lobby", "Playroom", "Bedroom", "House", "Road", "Shop", "Car park", "Subway", "Lawn", "Backyard", "Basement", "Balcony", "Lounge", "Reception", "Living room", "Kitchen", "Buttery", "Store"
        };
        return _xkXpKUuKDkUN9QpVYfsaf2WdQ2M;
    }

    /// <summary>
    /// This method and every command below it have empty bodies. Presets, movement, zoom, focus,
    /// iris, home, infrared, washer and wipers all return without error or effect, whatever the
    /// capabilities report.
    /// </summary>
    public override void SetPresetPosition(int presetNum)
    {
    }

    protected override void ContinuousMoveDirection(int speedX, int speedY)
    {
    }

    public override void StepMove(int stepsX, int stepsY)
    {
    }

    protected override void SetZoomLevel(int x)
    {
    }

    protected override void _1lvJYiXcir0FU82l8eM7q7fQibV(int x)
    {
    }

    public override void SetAutoFocus()
    {
    }

    protected override void SetFocusMode(int x)
    {
    }

    protected override void SetIrisLevel(int x)
    {
    }

    public override void MoveTo(Point pixelPoint, Size panelSize)
    {
    }

    public override void ShowRect(Rectangle rect, Size panelSize)
    {
    }

    public override void MoveToHome()
    {
    }

    public override void TurnOnInfraredLight()
    {
    }

    public override void RunWasher()
    {
    }

    public override void TurnOnWiper()
    {
    }

    public override void TurnOffWiper()
    {
    }

    public override void TurnOffInfraredLight()
    {
    }
}
