/*
 * A PTZ controller that reports every listed capability as supported and returns a fixed list of
 * preset names. Reinitialization and GetPresetsNames each wait on the shared pacer before doing
 * anything. Every movement, zoom, focus, preset and accessory command has an empty body, so calls
 * are accepted and have no effect.
 */
using System.Drawing;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class CameraPtzController : PtzControllerBase
{
    /// <summary>
    /// A single pacer instance is shared by Reinitialization and GetPresetsNames, so their waits go
    /// through the same object.
    /// </summary>
    private readonly FramePacer2 _framePacer = new FramePacer2(200);

    public CameraPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        _framePacer.WaitIfNeeded();

        // The chained assignment sets all eleven capability flags to true in one statement.
        Capabilities.ContiniousZoomSupports =
            Capabilities.ZoomSupports =
            Capabilities.ContiniousFocusSupports =
            Capabilities.ManualFocusSupports =
            Capabilities.AreaZoomSupports =
            Capabilities.MoveToSupports =
            Capabilities.HomePositionSupports =
            Capabilities.AutoFocusSupports =
            Capabilities.InfraredLightSupports =
            Capabilities.WasherControlSupports =
            Capabilities.WipersControlSupports = true;

        // The cast sets the low eight bits of the direction flags; which directions those bits
        // stand for is defined by PanTiltDirection.
        Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection)255;
    }

    public override string[] GetPresetsNames()
    {
        _framePacer.WaitIfNeeded();

        // The list is rebuilt on every call and stored in PresetNames before being returned; a preset
        // number's position in this array selects its name.
        PresetNames = new string[]
        {
            "Garage", "Door", "Street", "Hallway", "Gate",
            "Main entry", "Highway", "Lobby", "Playroom", "Bedroom",
            "House", "Road", "Shop", "Car park", "Subway",
            "Lawn", "Backyard", "Basement", "Balcony", "Lounge",
            "Reception", "Living room", "Kitchen", "Buttery", "Store"
        };

        return PresetNames;
    }

    /// <summary>
    /// Like every override below it, this body is empty, so a preset number is accepted but nothing
    /// moves.
    /// </summary>
    public override void SetPresetPosition(int presetNumber)
    {
    }

    protected override void MoveContinuous(int horizontalSpeed, int verticalSpeed)
    {
    }

    public override void StepMove(int horizontalStep, int verticalStep)
    {
    }

    protected override void ZoomInContinuous(int speed)
    {
    }

    protected override void ZoomOutContinuous(int speed)
    {
    }

    public override void SetAutoFocus()
    {
    }

    protected override void FocusNearContinuous(int speed)
    {
    }

    protected override void FocusFarContinuous(int speed)
    {
    }

    public override void MoveTo(Point point, Size frameSize)
    {
    }

    public override void ShowRect(Rectangle rect, Size frameSize)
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
