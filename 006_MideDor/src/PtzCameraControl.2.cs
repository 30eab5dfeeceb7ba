/*
 * Controls the camera's pan and tilt through HTTP GET commands to /cgi/ptdc.cgi, and reads preset
 * names from an XML admin page. InitCapabilities declares eight step directions, a home position
 * and click-to-move, but no continuous movement. MoveTo and StepMove both turn their input into a
 * relative offset that _moveRelativeTo sends. Every request shares one HttpResponseReader.
 */
using System.Drawing;
using System.Linq;
using System.Net;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

class PtzCameraControl : PtzControllerBase
{
  private const int MaxStepValue = 10;
  private const int MinStepValue = 1;

  private readonly HttpResponseReader _responseReader = new HttpResponseReader();

  public PtzCameraControl(ConnectionParameters conParams) : base(conParams)
  { }

  public override void InitCapabilities()
  {
    PtzCapabilities.HomePositionSupports = true;
    PtzCapabilities.SupportedStepMoveDirections =
      PanTiltDirection.Up | PanTiltDirection.Down | PanTiltDirection.Left |
      PanTiltDirection.Right | PanTiltDirection.UpLeft | PanTiltDirection.DownLeft |
      PanTiltDirection.UpRight | PanTiltDirection.DownRight;
    PtzCapabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
    PtzCapabilities.MoveToSupports = true;
  }

  public override void MoveTo(Point normPoint, Size viewSize)
  {
    int viewCenterY = viewSize.Height / 2;
    int viewCenterX = viewSize.Width / 2;

    // The full view width maps to 33 offset units and the full height to 24.
    const double _maxDevX = 33;
    const double _maxDevY = 24;
    double coefX = viewSize.Width / _maxDevX;
    double coefY = viewSize.Height / _maxDevY;

    // For a 640x480 view and a click at (480,120), coefX is about 19.39 and coefY is 20, so devX
    // is 160/19.39, about 8.25, and devY is 120/20 = 6.
    Point clickedPoint = new Point(viewCenterX, viewCenterY);
    //переводим клик в координаты поворота
    double devX = (normPoint.X - clickedPoint.X) / coefX;
    // Y is taken as center minus click, so a click above the center gives a positive offset.
    double devY = (clickedPoint.Y - normPoint.Y) / coefY;
    _moveRelativeTo(devX, devY);
  }

  public override void StepMove(int xDirect, int yDirect)
  {
    // Both step values go through RoundStepValue with the limits 1 and 10 before they are sent.
    int posX = RoundStepValue(xDirect, MinStepValue, MaxStepValue, true);
    int posY = RoundStepValue(yDirect, MinStepValue, MaxStepValue, true);
    _moveRelativeTo(posX, posY);
  }

  private void _moveRelativeTo(double posX, double posY)
  {
    // Invariant culture always writes a '.' decimal point, for example 8.25, whatever the
    // machine's locale.
    string commandStr = string.Format(System.Globalization.CultureInfo.InvariantCulture, "/cgi/ptdc.cgi?command=set_relative_pos&posX={0}&posY={1}",
      posX, posY);

    CgiRequestExecutor.ExecuteGetRequest(_responseReader, ConParams, commandStr);
  }

  public override void MoveToHome()
  {
    string commandStr = string.Format("/cgi/ptdc.cgi?command=go_home");

    CgiRequestExecutor.ExecuteGetRequest(_responseReader, ConParams, commandStr);
  }

  public override void SetPresetPosition(int index)
  {
    string commandStr = string.Format("/cgi/ptdc.cgi?command=goto_preset_position&index={0}", index);
    CgiRequestExecutor.ExecuteGetRequest(_responseReader, ConParams, commandStr);

  }

  public override string[] GetPresetsNames()
  {
    string commandStr = "/eng/admin/cam_control.cgi";

    var request = new RequestSettings(ConParams, commandStr);
    request.SetUserAgent("Mozilla/4.0");

    WebRequest webRequest = WebRequestFactory.CreateGetRequest(request);
    string responceStr = _responseReader.DownloadString(webRequest, null, null, null);

    // Parse throws if the page is not well-formed XML. Names come back in document order, and the
    // array is empty when there are no presetName elements.
    System.Xml.Linq.XDocument parsedDoc = System.Xml.Linq.XDocument.Parse(responceStr);
    return
      parsedDoc.Descendants("presetName").Select(element => element.Value)
      .ToArray();
  }

}
