/*
 * Drives a camera's pan, tilt, zoom and focus through POST bodies sent to the ptz2.fcgi endpoint.
 * Reinitialization asks the camera for its ptzid and, only if one comes back, stores it and
 * advertises zoom, focus and step-move support. Every later command embeds that id. Continuous
 * moves send signed speeds, with zoom-out and focus-far negating the given speed.
 */
#region Using Directives

using System.Collections.Generic;
using System.Net;

using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

#endregion

class NvcPtzController : PtzControllerBase
{
    public NvcPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    private string ptz = "/nvc-cgi/ptz/ptz2.fcgi";
    /// <summary>
    /// Set only by Reinitialization; until then string.Format writes it as empty text.
    /// </summary>
    private string ptzId;
    private readonly CgiWebClient HttpCommandSender = new CgiWebClient();

    public override void Reinitialization()
    {
        string requestStr = "nvc-cgi/ptz/ptz2.fcgi?query=ptzinfo";
        CgiRequest2 request = new CgiRequest2(ConParams, requestStr);
        WebRequest wr = WebRequestFactory.CreateWebRequest(request);
        Dictionary<string, string> dict = HttpCommandSender.ParseKeyValues(wr, null, null, null);

        // Without ptzid the method returns early, leaving ptzId and the capabilities as they were.
        if (dict.ContainsKey("ptzid"))
            ptzId = dict["ptzid"];
        else
            return;

        Capabilities.ZoomSupports = Capabilities.MaxMinZoomSupports = true;
        Capabilities.ContiniousZoomSupports = true;
        Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports = true;
        Capabilities.SupportedStepMoveDirections = (PanTiltDirection)255;
    }

    private void ExecuteRequest(string request)
    {
        HttpRequestHelper.ExecutePostRequest(HttpCommandSender, ConParams, ptz, request);
    }

    public override string[] GetPresetsNames()
    {
        // PresetNames always get twenty entries; the camera is not asked how many it has.
        base.InitPresetNames(20);
        return PresetNames;
    }

    public override void SetPresetPosition(int number)
    {
        // The text stored in PresetNames at that index is sent as the preset, so GetPresetsNames
        // must have filled the list, and an index outside it throws.
        ExecuteRequest(string.Format(
            "ptzid={0}&gotodevicepreset={1}",
            ptzId,
             PresetNames[number]));
    }

    public override void Stop()
    {
        // Zeroes pan, tilt and zoom in one command.
        ExecuteRequest(string.Format("ptzid={0}&cpantiltzoommove=0,0,0", ptzId));
    }

    protected override void MoveContinuous(int p, int t)
    {
        ExecuteRequest(string.Format("ptzid={0}&cpantiltmove={1},{2}", ptzId, p, t));
    }

    protected override void ZoomInContinuous(int speed)
    {
        ExecuteRequest(string.Format("ptzid={0}&czoommove={1}", ptzId, speed));
    }

    protected override void ZoomOutContinuous(int speed)
    {
        // Zoom-out reuses czoommove with the sign flipped: speed 3 sends -3.
        ExecuteRequest(string.Format("ptzid={0}&czoommove={1}", ptzId, -speed));
    }

    protected override void FocusNearContinuous(int speed)
    {
        ExecuteRequest(string.Format("ptzid={0}&cfocusmove={1}", ptzId, speed));
    }

    protected override void FocusFarContinuous(int speed)
    {
        ExecuteRequest(string.Format("ptzid={0}&cfocusmove={1}", ptzId, -speed));
    }
}
