/*
 * Drives a camera's zoom and focus by posting relative step commands to one CGI path, and declares
 * stepwise pan and tilt unsupported. Each method multiplies the requested step by a fixed
 * magnitude and posts the result through HttpRequestExecutor, reusing one CgiWebClient.
 */
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class CgiPtzController7 : PtzControllerBase
{
    /// <summary>
    /// Converts the step count into the command value: StepZoomIn(3) posts rzoom=+30 and
    /// FocusNear(2) posts rfocus=-20.
    /// </summary>
    private const int StepMagnitude = 10;

    private const string PtzCgiPath = "/cgi-bin/ptz.cgi";

    private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    public CgiPtzController7(ConnectionParameters conParams)
        : base(conParams)
    {
        Capabilities.ZoomSupports = true;
        Capabilities.ManualFocusSupports = true;
        // None offers no stepwise pan or tilt direction.
        Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
    }

    public override void StepZoomIn(int step)
    {
        var postData = new WebRequestData("rzoom=+" + (step * StepMagnitude));
        HttpRequestExecutor.ExecutePostRequest(HttpCommandSender, ConParams, PtzCgiPath, postData);
    }

    public override void StepZoomOut(int step)
    {
        var postData = new WebRequestData("rzoom=-" + (step * StepMagnitude));
        HttpRequestExecutor.ExecutePostRequest(HttpCommandSender, ConParams, PtzCgiPath, postData);
    }

    public override void FocusFar(int step)
    {
        // Unlike the other three commands, focus far sends the value with no sign.
        var postData = new WebRequestData("rfocus=" + (step * StepMagnitude));
        HttpRequestExecutor.ExecutePostRequest(HttpCommandSender, ConParams, PtzCgiPath, postData);
    }

    public override void FocusNear(int step)
    {
        var postData = new WebRequestData("rfocus=-" + (step * StepMagnitude));
        HttpRequestExecutor.ExecutePostRequest(HttpCommandSender, ConParams, PtzCgiPath, postData);
    }

    public override string[] GetPresetsNames()
    {
        // Reports no preset names.
        return null;
    }
}
