/*
 * Drives pan/tilt by sending requests to setup.cgi on Host with the stored Credentials.
 * Reinitialization advertises preset recall, home, step moves in all directions and click-to-move,
 * but no continuous moves. Each command method builds one query string and sends it without
 * checking any response. Step moves are reduced to signs, and MoveTo turns an image point into
 * absolute pan/tilt values.
 */
using System;
using System.Drawing;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class PtzCameraControl3 : PtzControllerBase
{
    /// <summary>
    /// The PTZ port the Tantos SDW type registers (TantosPlugin.PtzPortDescriptor), named there as CameraCredentials.PtzPort;
    /// its value is given nowhere: 5000 (chosen). The commands go over the camera's HTTP port.
    /// </summary>
    public const int PtzPort = 5000;

    public PtzCameraControl3(string b, string c, string e, Guid f, int? m = null)
        : base(b, c, e, f, m)
    {
        // Sets up eight preset slots; GetPresetsNames later returns the PresetNames field itself,
        // so callers share that array rather than a copy.
        InitPresetNames(8);
    }

    #region constructor
    #endregion
    #region overrides
    public override void Reinitialization()
    {
        Capabilities.MoveToSupports = true;
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.All;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
        Capabilities.HomePositionSupports = true;
    }

    public override String[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(Int32 index)
    {

        // Callers pass a zero-based index but the device is one-based: index 0 sends ptzpreset=1.
        HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?ptzpreset={1}", Host, index + 1));

    }

    public override void MoveToHome()
    {
        HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?ptzgohome=1", Host));
    }

    public override void StepMove(Int32 x, Int32 y)
    {
        // Only the sign of each axis is sent, so StepMove(5, -3) sends ptzmove=1,-1, and a zero
        // axis stays 0.
        Int32 panStep = ClampDirection(x);
        Int32 tiltStep = ClampDirection(y);

        HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?ptzmove={1},{2}", Host, panStep, tiltStep));
    }

    private Int32 ClampDirection(Int32 value)
    {

        if (value <= -1)
        {
            return -1;
        }
        else if (value >= 1)
        {
            return 1;
        }
        
        return 0;
    }

    public override void MoveTo(Point positionInImage, Size imageSize)
    {
        Int32 centerX = imageSize.Width / 2;
        Int32 centerY = imageSize.Height / 2;
        Int32 panPosition, tiltPosition;

        // Three exact sizes use the 8940/3360 range and any other size uses the 6880/2580 one;
        // both dimensions must be non-zero, or the integer divisions below throw.
        if (imageSize.Height == 2048 && imageSize.Width == 1536 ||
            imageSize.Height == 1920 && imageSize.Width == 1080 ||
            imageSize.Height == 720 && imageSize.Width == 480)
        {
            panPosition = 4470 - positionInImage.X * 8940 / imageSize.Width;
            tiltPosition = 1680 - positionInImage.Y * 3360 / imageSize.Height;

        }
        else
        {
            // For 1280x720, point (0,0) gives 3440,1290 and the centre (640,360) gives 0,0, so the
            // centre maps to zero and the edges to plus or minus half the range, with integer
            // division truncating.
            panPosition = 3440 - positionInImage.X * 6880 / imageSize.Width;
            tiltPosition = 1290 - positionInImage.Y * 2580 / imageSize.Height;
        }

        // Taken together, the four quadrant tests match every point exactly once, and each sends
        // the same request with both values halved, so (0,0) on 1280x720 sends ptzmoveto=1720,645.
        if (positionInImage.X <= centerX && positionInImage.Y < centerY)
        {
            HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?language=ie&ptzduration=1&ptzmoveto={1},{2}", Host, panPosition / 2, tiltPosition / 2));
        }
        if (positionInImage.X > centerX && positionInImage.Y < centerY)
        {
            HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?language=ie&ptzduration=1&ptzmoveto={1},{2}", Host, panPosition / 2, tiltPosition / 2));
        }
        if (positionInImage.X < centerX && positionInImage.Y >= centerY)
        {
            HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?language=ie&ptzduration=1&ptzmoveto={1},{2}", Host, panPosition / 2, tiltPosition / 2));
        }
        if (positionInImage.X >= centerX && positionInImage.Y >= centerY)
        {
            HttpDeviceHelper.SendRequest(Credentials, String.Format("http://{0}/setup.cgi?language=ie&ptzduration=1&ptzmoveto={1},{2}", Host, panPosition / 2, tiltPosition / 2));
        }
    }

    #endregion
}
