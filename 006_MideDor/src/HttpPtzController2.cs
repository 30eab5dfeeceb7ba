/*
 * Drives a camera that has only zoom and focus, with no pan or tilt, by sending HTTP GET requests
 * to its vb.htm CGI page. Each continuous zoom or focus command first sends a separate ptzspeed
 * request and then the ipncptz command request, so the device gets the speed before the motion
 * starts. Stop and SetAutoFocus send only the command request.
 */
using Gardalor.IpDevices;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Работа с камерами типа IP+Zoom/Focus
/// </summary>
internal class HttpPtzController2 : PtzDeviceBase
{
  private const int C_MIN_SPEED_VALUE_MIN = 0;

  private const int C_MIN_SPEED_VALUE_MAX = 4;

  public HttpPtzController2(ConnectionParameters conParams) : base(conParams)
  {
  }

  /// <summary>
  /// Declares continuous, manual and auto focus and continuous zoom as supported, and sets both
  /// pan-tilt direction sets to None, so callers are offered no movement directions.
  /// </summary>
  public override void Reinitialization()
  {
    Capabilities.ContiniousFocusSupports = true;
    Capabilities.ManualFocusSupports = true;
    Capabilities.ZoomSupports = true;
    Capabilities.ContiniousZoomSupports = true;

    Capabilities.ContiniousFocusSupports = true;
    Capabilities.AutoFocusSupports = true;

    // Поворот и наклон не поддерживаются
    Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
    Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
  }

  #region Члены IDeviceController

  public override void ContiniousFocusFar(int speed)
  {
    SendMessageToDevice(speed);

    Move("fosucin");
  }

  public override void ContiniousFocusNear(int speed)
  {
    SendMessageToDevice(speed);

    Move("fosucout");
  }

  public override void SetAutoFocus()
  {
    Move("autofocus");
  }

  public override void ContiniousZoomIn(int speed)
  {
    SendMessageToDevice(speed);
    Move("zoomin");
  }

  public override void ContiniousZoomOut(int speed)
  {
    SendMessageToDevice(speed);
    Move("zoomout");
  }

  public override void Stop()
  {
    Move("stop");
  }

  #endregion

  private void Move(string direction)
  {
    string uri = string.Format("/vb.htm?language=ie&ipncptz={0}", direction);
    HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, uri);
  }

  private void SendMessageToDevice(int speed)
  {
    // Checks the speed against the 0 to 4 range given by the two constants before the request is
    // built.
    CheckDivecePTZSpeedVariable(speed, C_MIN_SPEED_VALUE_MIN, C_MIN_SPEED_VALUE_MAX, false);
    string uri = string.Format("/vb.htm?language=ie&ptzspeed={0}", speed);
    HttpRequestExecutor.ExecuteGetRequest(CgiExecutor, ConParams, uri);
  }

  public override string[] GetPresetsNames()
  {
    return null;
  }
}
