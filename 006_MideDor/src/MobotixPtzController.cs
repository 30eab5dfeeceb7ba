/*
 * Drives pan, tilt, zoom, presets and move-to-point by sending click.cgi queries through
 * CgiCommandClient. Each base-class hook formats one query and ignores the response.
 */
using System.Drawing;
using Gardalor.RealTimeFrameProviding;

internal class MobotixPtzController : PtzControllerBase
{
    private const string MoveRelativeFormat = "moverel&x={0}&y={1}";
    private const string ZoomRelativeFormat = "zoomrel={0}";

    public MobotixPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        // Sixteen preset names match the 0 to 15 range accepted by SetPresetPosition.
        InitPresetNames(16);

        Capabilities.ZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.MoveToSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int position)
    {
        // Zero-based positions map to one-based views, so 0 loads view 1 and 15 loads view 16. Any
        // other value sends nothing.
        if (position >= 0 && position <= 15)
        {
            string loadview = string.Format("loadview={0}", position + 1);

            SendClickCommand(loadview);
        }
    }

    protected override void MoveContinuous(int rotateArgument, int tiltArgument)
    {
        string moveRel = string.Format(MoveRelativeFormat, rotateArgument, tiltArgument);

        SendClickCommand(moveRel);
    }

    protected override void ResetPanTilt()
    {
        string moveRel = string.Format(MoveRelativeFormat, 0, 0);

        SendClickCommand(moveRel);
    }

    protected override void ZoomInContinuous(int zoomArgument)
    {
        string zoom = string.Format(ZoomRelativeFormat, zoomArgument);

        SendClickCommand(zoom);
    }

    protected override void ZoomOutContinuous(int zoomArgument)
    {
        // Zoom out reuses the relative zoom query with the argument negated, so 5 becomes
        // zoomrel=-5.
        string zoom = string.Format(ZoomRelativeFormat, -zoomArgument);

        SendClickCommand(zoom);
    }

    protected override void ResetZoom()
    {
        string moveRel = string.Format(ZoomRelativeFormat, 0);

        SendClickCommand(moveRel);
    }

    public override void MoveTo(Point position, Size imageSize)
    {
        // Sends the given point with Y reduced by 10. The image size is not part of the query.
        string moveTo = string.Format("x={0}&y={1}", position.X, position.Y - 10);

        SendClickCommand(moveTo);
    }

    private void SendClickCommand(string query)
    {
        // Every query is appended to /control/click.cgi?, and the response string is discarded.
        string cgiCommand = string.Format("/control/click.cgi?{0}", query);
        CgiCommandClient.ExecuteCgiCommand(ConParams, cgiCommand);
    }
}
