using Basic;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

/// <summary>
/// LTV контроллер управления камерой
/// </summary>
internal class BasicPtzController : PtzControllerBase
{
    /// <summary>
    /// Shared by all instances; the sender is stateless per call, so one copy serves every
    /// controller.
    /// </summary>
    private static readonly HttpRequestSender _requestSender = new HttpRequestSender();

    public BasicPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return null;
    }

    public override void InitializeCapabilities()
    {
        // Only one-shot autofocus is offered here; every other PTZ capability stays at its
        // default.
        PtzCapabilities2.AutoFocusSupports = true;
    }

    public override void SetAutoFocus()
    {
        HttpRequestHelper.ExecutePostRequest(_requestSender,
            ConParams, "/cgi-bin/action.fcgi", "action=set_setup&menu=video.af&af_cmd=oneshot");
    }
}
