/*
 * Controls zoom, focus and pan/tilt with image.cgi control requests on the connection's zero-based
 * channel. Each public step method calls Zoom or Focus, and the sign of the step gives the
 * direction. The step is scaled through the base ScaleSpeed and multiplied by 10. All requests
 * share SendRequest's URL prefix.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class FocusZoomPtzController : PtzControllerBase
{
  public FocusZoomPtzController(ConnectionParameters conParams)
    : base(conParams)
  {
  } // ctor

  public override void Reinitialization()
  {
    Capabilities.ZoomSupports = Capabilities.ManualFocusSupports = true;
    Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;

    // Preset names are initialised with a count of 0, and GetPresetsNames returns the resulting
    // PresetNames.
    base.InitPresetNames(0);
  }

  public override string[] GetPresetsNames()
  {
    return PresetNames;
  }

  protected override void MoveContinuous(int horValue, int verValue)
  {
    const string RequestTemplate = "msubmenu=ptr&Pan={0}&Tilt={1}";

    SendRequest(string.Format(RequestTemplate, horValue, verValue));
  } // MoveContinuous

  protected override void ResetPanTilt()
  {
    // Sends zero pan and tilt through the same ptr request that MoveContinuous uses.
    SendRequest("msubmenu=ptr&Pan=0&Tilt=0");
  } // ResetPanTilt

  public override void StepZoomIn(int step)
  {
    Zoom(step);
  }

  public override void StepZoomOut(int step)
  {
    // The step is negated before scaling, so the direction is carried only by the sign.
    Zoom(-step);
  }

  public override void FocusFar(int step)
  {
    Focus(step);
  }

  public override void FocusNear(int step)
  {
    Focus(-step);
  }

  private void Focus(int step)
  {
    var value = ScaleStep(step);

    const string RequestTemplate = "msubmenu=focus&Focus={0}";
    SendRequest(string.Format(RequestTemplate, value));
  }

  private void Zoom(int step)
  {
    var value = ScaleStep(step);

    // Zoom is sent through the focus submenu, with a Zoom parameter in place of Focus.
    const string RequestTemplate = "msubmenu=focus&Zoom={0}";
    SendRequest(string.Format(RequestTemplate, value));
  }

  private void SendRequest(string request)
  {
    var channel = ConnectionHelper.GetChannelNumberThatStartsFromZero(ConParams);

    const string RequestTemplate = "/stw-cgi/image.cgi?action=control&Channel={0}&";
    // The trailing '&' lets each caller append its own parameters. For example, channel 0 with
    // "msubmenu=focus&Zoom=50" gives
    // "/stw-cgi/image.cgi?action=control&Channel=0&msubmenu=focus&Zoom=50".
    var command = string.Format(RequestTemplate, channel);

    var fullRequest = command + request;
    // The response is not checked.
    HttpRequestHelper.ExecuteGetRequest(CgiExecutor, ConParams, fullRequest);
  }

  private int ScaleStep(int value)
  {
    // ScaleSpeed maps the step into 0..10, and the result is multiplied by 10. For example, a
    // scaled 7 is sent as 70.
    var percent = base.ScaleSpeed(value, 0, 10, true);

    int result = percent * 10;
    return result;
  } // ScaleStep
}
