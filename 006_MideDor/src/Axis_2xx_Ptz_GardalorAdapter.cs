/*
 * Maps focus, zoom and autofocus commands to relative optics CGI requests on the device. The step
 * methods do not send the duration; they use it only to pick a small step below 30 and a big step
 * otherwise. Every request goes through SendOpticsRequest, which builds it from the stored
 * connection parameters, sends it with one shared CgiWebClient and drops the reply.
 */
using System.Net;

using Gardalor.RealTimeFrameProviding;

internal class Axis_2xx_Ptz_GardalorAdapter : PtzControllerBase {
    private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    private readonly ConnectionParameters _conParams;

    public Axis_2xx_Ptz_GardalorAdapter(ConnectionParameters conParams) : base(conParams) {
        _conParams = conParams;
    }

    public override string[] GetPresetsNames() {
        // No preset names are provided, so callers receive null rather than an empty array.
        return null;
    }

    public override void Reinitialization() {
        Capabilities.ZoomSupports = Capabilities.ManualFocusSupports = Capabilities.AutoFocusSupports = true;
        Capabilities.SupportedContiniousMoveDirections = Capabilities.SupportedStepMoveDirections = 0;
    }

    public override void FocusFar(int timeMs) {
        // timeMs 29 gives "rfocus=+minstep", while 30 or more gives "rfocus=+bigstep". The near,
        // zoom in and zoom out methods follow the same rule with their own sign and parameter.
        string stringRequest = "/axis-cgi/opticssetup.cgi?rfocus=" + (timeMs < 30 ? "+minstep" : "+bigstep");
        SendOpticsRequest(stringRequest);
    }

    public override void FocusNear(int timeMs) {
        string stringRequest = "/axis-cgi/opticssetup.cgi?rfocus=" + (timeMs < 30 ? "-minstep" : "-bigstep");
        SendOpticsRequest(stringRequest);
    }

    public override void StepZoomIn(int timeMs) {
        string stringRequest = "/axis-cgi/opticssetup.cgi?rzoom=" + (timeMs < 30 ? "+minstep" : "+bigstep");
        SendOpticsRequest(stringRequest);
    }

    public override void StepZoomOut(int timeMs) {
        string stringRequest = "/axis-cgi/opticssetup.cgi?rzoom=" + (timeMs < 30 ? "-minstep" : "-bigstep");
        SendOpticsRequest(stringRequest);
    }

    public override void SetAutoFocus() {
        string stringRequest = "/axis-cgi/opticssetup.cgi?autofocus=perform";
        SendOpticsRequest(stringRequest);
    }

    private void SendOpticsRequest(string stringRequest) {
        var webRequestParameters = new CgiRequest2(_conParams, stringRequest);
        WebRequest httpWebRequest = WebRequestFactory.CreateWebRequest(webRequestParameters);
        HttpCommandSender.DownloadString(httpWebRequest, null, null, null);
    }
}
