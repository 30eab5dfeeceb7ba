/*
 * Drives a camera's pan and tilt through HTTP GET requests to /cgi/ptdc.cgi. MoveTo turns a
 * clicked point into an offset from the frame centre, measured in grid sectors, and StepMove
 * scales step counts through ScaleSpeed; both then send set_relative_pos. The home and preset
 * commands are single fixed requests. Preset names are read from the presetName elements of an XML
 * admin page, and Reinitialization declares the capabilities these methods back.
 */
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

internal class HttpPtzController5 : PtzControllerBase
{
    //Зум: 1-10х
    private const int ZoomFactor = 10;

    private const int MinStep = 1;

    /// <summary>
    /// MoveTo measures offsets in these sectors: the frame width spans 33 of them and the height
    /// 24.
    /// </summary>
    private const int HorizontalSectors = 33;
    private const int VerticalSectors = 24;

    private readonly CgiWebClient
        _requestSender = new CgiWebClient();

    public HttpPtzController5(ConnectionParameters conParams) : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.HomePositionSupports = true;
        // A value of 255 sets the low eight direction flags, and 0 sets none, so continuous moves
        // get no directions.
        Capabilities.SupportedStepMoveDirections = (PanTiltDirection) 255;
        Capabilities.SupportedContiniousMoveDirections = (PanTiltDirection) 0;
        Capabilities.MoveToSupports = true;
    }

    public override void MoveTo(Point position, Size sourceSize)
    {
        var hh = sourceSize.Height/2; //Oy
        var hw = sourceSize.Width/2; //Ox;

        var xFactor = (double) sourceSize.Width/HorizontalSectors;
        var yFactor = (double) sourceSize.Height/VerticalSectors;

        var materialPoint = new Point(hw, hh);
        // Example: a 660x480 frame gives factors of 20, and a click at (495, 120) yields moveX =
        // (495-330)/20 = 8.25 and moveY = (240-120)/20 = 6, so points above centre give a positive
        // Y.
        var moveX = (position.X - materialPoint.X)/xFactor;
        var moveY = (materialPoint.Y - position.Y)/yFactor;
        MoveRelative(moveX, moveY);
    }

    public override void StepMove(int xStep, int yStep)
    {
        var moveX = ScaleSpeed(xStep, MinStep, ZoomFactor, true);
        var moveY = ScaleSpeed(yStep, MinStep, ZoomFactor, true);
        MoveRelative(moveX, moveY);
    }

    private void MoveRelative(double moveX, double moveY)
    {
        // Doubles are formatted with the invariant culture, so a fractional offset always uses a dot
        // separator.
        var query = string.Format(CultureInfo.InvariantCulture, "/cgi/ptdc.cgi?command=set_relative_pos&posX={0}&posY={1}", moveX, moveY);
        HttpRequestExecutor.ExecuteGetRequest(_requestSender, ConParams, query);
    }

    public override void MoveToHome()
    {
        const string query = "/cgi/ptdc.cgi?command=go_home";
        HttpRequestExecutor.ExecuteGetRequest(_requestSender, ConParams, query);
    }

    public override void SetPresetPosition(int index)
    {
        var query = string.Format("/cgi/ptdc.cgi?command=goto_preset_position&index={0}", index);
        HttpRequestExecutor.ExecuteGetRequest(_requestSender, ConParams, query);
    }

    public override string[] GetPresetsNames()
    {
        const string path = "/eng/admin/cam_control.cgi";
        var query = new CgiRequest2(ConParams, path);
        
        query.UserAgent = "Mozilla/4.0";
        var request = WebRequestFactory.CreateWebRequest(query);
        var response = _requestSender.DownloadString(request, null, null, null);
        var xml = XDocument.Parse(response);
        // Names come back in document order. A page without presetName elements gives an empty
        // array, and a response that is not XML makes XDocument.Parse throw.
        return xml.Descendants("presetName").Select(element => element.Value).ToArray();
    }
}
