/*
 * Drives a camera's pan, tilt, zoom and focus through HTTP CGI GET requests whose query carries
 * the escaped login and password. A continuous move first sends the absolute pan and tilt speeds
 * to a settings endpoint, then sends the direction command. Zoom and focus commands ignore their
 * speed argument, and Stop sends a single stop action. Presets are called by a one-based number on
 * a separate dome-control endpoint.
 */
using System;
using System.Collections.Generic;
using Basic.Device.Ptz;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class PtzController2 : PtzDeviceBase
{
  private const string PtzCommandFormat =
    "/cgi-bin/ptz_cgi?action={0}&user={1}&pwd={2}";

  private const string UpCommand = "Up";
  private const string DownCommand = "Down";
  private const string LeftCommand = "Left";
  private const string RightCommand = "Right";
  private const string ZoomOutCommand = "ZoomSub";
  private const string ZoomInCommand = "ZoomAdd";
  private const string FocusFarCommand = "FocusAdd";
  private const string FocusNearCommand = "FocusSub";
  private const string StopCommand = "Stop";

  /// <summary>
  /// Only the four straight directions are mapped. For any other direction the resolver returns, no
  /// move command is sent, though the speed request has already gone out.
  /// </summary>
  private readonly Dictionary<PtzMoveDirection, string>
    directionCommands =
      new Dictionary<PtzMoveDirection, string>
      {
        { PtzMoveDirection.Up, UpCommand },
        { PtzMoveDirection.Down, DownCommand },
        { PtzMoveDirection.Left, LeftCommand },
        { PtzMoveDirection.Right, RightCommand }
      };

  public PtzController2(ConnectionParameters conParams)
    : base(conParams)
  {
  }

  public override void ConfigureCapabilities()
  {
    Capabilities.ContiniousFocusSupports =
      Capabilities.ManualFocusSupports = true;
    Capabilities.ZoomSupports =
      Capabilities.ContiniousZoomSupports = true;
    Capabilities.SupportedContiniousMoveDirections =
      PanTiltDirection.All;
  }

  public override void ContiniousFocusFar(int speed)
  {
    SendPtzCommand(FocusFarCommand);
  }

  public override void ContiniousFocusNear(int speed)
  {
    SendPtzCommand(FocusNearCommand);
  }

  public override void ContiniousMove(int panSpeed, int tiltSpeed)
  {
    PtzMoveDirection direction =
      DirectionResolver.GetDirection(panSpeed, tiltSpeed);
    // Signs only pick the direction, so the speeds go out as magnitudes: pan -3, tilt 0 sends
    // HSpeed=3&VSpeed=0 before the resolved direction command.
    SetPtzSpeed(Math.Abs(panSpeed), Math.Abs(tiltSpeed));
    string ptzMoveDirection;
    if (directionCommands.TryGetValue(direction,
      out ptzMoveDirection))
    {
      SendPtzCommand(ptzMoveDirection);
    }
  }

  public override void ContiniousZoomIn(int speed)
  {
    SendPtzCommand(ZoomInCommand);
  }

  public override void ContiniousZoomOut(int speed)
  {
    SendPtzCommand(ZoomOutCommand);
  }

  public override void Stop()
  {
    SendPtzCommand(StopCommand);
  }

  public override String[] GetPresetsNames()
  {
    // Asks the base class to fill names for 20 presets, then returns the inherited array.
    base.FillPresetNames(20);
    return presetNames;
  }

  public override void SetPresetPosition(int presetIndex)
  {
    // presetIndex is zero-based while the camera numbers presets from one, so index 0 calls
    // PresetNum=1.
    string setPreset =
      string.Format(
        "/cgi-bin/domecontrol_cgi?action=PresetCall&user={0}&pwd={1}&PresetNum={2}",
        Uri.EscapeDataString(ConParams.Login ?? String.Empty), Uri.EscapeDataString(ConParams.Password ?? String.Empty), (presetIndex + 1));
    HttpHelper2.ExecuteGetRequest(HttpTransport, ConParams,
      setPreset);
  }

  private void SetPtzSpeed(int horizontalSpeed, int verticalSpeed)
  {
    string speedCommand =
      string.Format(
        "/cgi-bin/ptzsetting_cgi?action=set&user={0}&pwd={1}&HSpeed={2}&VSpeed={3}",
        Uri.EscapeDataString(ConParams.Login ?? String.Empty), Uri.EscapeDataString(ConParams.Password ?? String.Empty), horizontalSpeed, verticalSpeed);

    HttpHelper2.ExecuteGetRequest(HttpTransport, ConParams,
      speedCommand);
  }

  private void SendPtzCommand(string command)
  {
    // A null login or password becomes an empty parameter, because Uri.EscapeDataString would
    // throw on null.
    string ptzCommand = string.Format(PtzCommandFormat,
      command, Uri.EscapeDataString(ConParams.Login ?? String.Empty), Uri.EscapeDataString(ConParams.Password ?? String.Empty));
    HttpHelper2.ExecuteGetRequest(HttpTransport, ConParams,
      ptzCommand);
  }
}
