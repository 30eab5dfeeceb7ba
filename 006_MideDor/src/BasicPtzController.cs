/*
 * Minimal PTZ controller that declares only autofocus support in Reinitialization and triggers a
 * one-shot autofocus by posting a setup action to the camera's action.fcgi endpoint through one
 * static web client shared by all instances.
 */
using Basic;
using Basic.Device.Ptz;
using Basic.Device.Ptz.Enums;

/// <summary>
/// LTV контроллер управления камерой
/// </summary>
internal class BasicPtzController : PtzControllerBase
{
    private static readonly CgiWebClient _requestSender = new CgiWebClient();

    public BasicPtzController(Gardalor.RealTimeFrameProviding.ConnectionParameters conParams) : base(conParams)
    {
    }

    public override string[] GetPresetsNames()
    {
        return null;
    }

    public override void Reinitialization()
    {
        Capabilities.AutoFocusSupports = true;
    }

    public override void SetAutoFocus()
    {
        HttpRequestExecutor.ExecutePostRequest(_requestSender,
            ConParams, "/cgi-bin/action.fcgi", "action=set_setup&menu=video.af&af_cmd=oneshot");
    }
}
