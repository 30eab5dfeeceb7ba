/*
 * Drives a camera's pan, tilt, zoom, focus and wiper over HTTP. Every public action becomes a
 * numeric command code plus up to three integer parameters. QueryPtz formats these into a JSON
 * body and POSTs it to one fixed PTZ endpoint. ExtractStatus then reads the StatusString from the
 * reply, and any value other than "Succeed" is logged and thrown as a PtzControllerException.
 */
using System;
using System.Text.RegularExpressions;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz;
using Basic.IO;
using Basic.Protocols.Http.Messages;
using Utils = Basic.Utils;

public class CameraPtzController : PtzDeviceBase
{
    private const int StopCommand = 0x0901;

    private const int MinStep = 1;
    private const int MaxStep = 8;
    private const int NoParameter = 0;

    private const int UpSpeed = 0x402;
    private const int UpRightSpeed = 0x802;
    private const int UpLeftSpeed = 0x702;

    private const int DownSpeed = 0x404;
    private const int DownRightSpeed = 0x804;
    private const int DownLeftSpeed = 0x704;

    private const int LeftSpeed = 0x504;
    private const int RightSpeed = 0x502;

    private const int ZoomInSpeed = 0x302;
    private const int ZoomOutSpeed = 0x304;

    private const int FocusNear = 0x202;
    private const int FocusFar = 0x204;

    /// <summary>
    /// Captures the quoted value that follows "StatusString": in the reply, and only when a comma
    /// comes after its closing quote.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex PtzMessageRegex = new System.Text.RegularExpressions.Regex("\"StatusString\"\\s*:\\s*\"(?<status>\\w+(\\s*\\w*)*)\"\\s*,");

    private const string PtzApi = "/LAPI/V1.0/Channel/0/PTZ/PTZCtrl";
    /// <summary>
    /// The doubled braces are literal braces in string.Format, so only {0} to {3} are filled in.
    /// </summary>
    private const string PtzJsonRequestFormat = "Json={{\"PTZCmd\": {0}, \"Para1\": {1}, \"Para2\": {2}, \"Para3\": {3} }}";
    
    public CameraPtzController(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    /// <summary>
    /// Advertises wipers, zoom and manual focus, plus continuous zoom and continuous focus. These
    /// are the actions this class overrides.
    /// </summary>
    public override void ApplyCapabilities()
    {
        commands.WipersControlSupports = true;

        commands.ZoomSupports = true;
        commands.ManualFocusSupports = true;

        commands.ContiniousZoomSupports = true;
        commands.ContiniousFocusSupports = true;
    }

    public override string[] GetPresetsNames()
    {
        return presetNames;
    }

    public override void Stop()
    {
        QueryPtz(StopCommand);
    }

    public override void ContiniousMove(int horizonalSpeed, int verticalSpeed)
    {
        int ptzCommand;
        int para1;

        // The direction is chosen from the signs of the zero-based speeds. Straight moves send one
        // converted speed, taken from the axis that matters.
        var direction = DirectionResolver.GetPtzMoveDirectionByZeroBasedSpeed(horizonalSpeed, verticalSpeed);
        switch (direction)
        {
            case PtzMoveDirection.Up:
                ptzCommand = UpSpeed;
                para1 = ConvertSpeed(verticalSpeed, MinStep, MaxStep, false);
                break;
            case PtzMoveDirection.Down:
                ptzCommand = DownSpeed;
                para1 = ConvertSpeed(verticalSpeed, MinStep, MaxStep, false);
                break;
            case PtzMoveDirection.Left:
                ptzCommand = LeftSpeed;
                para1 = ConvertSpeed(horizonalSpeed, MinStep, MaxStep, false);
                break;
            case PtzMoveDirection.Right:
                ptzCommand = RightSpeed;
                para1 = ConvertSpeed(horizonalSpeed, MinStep, MaxStep, false);
                break;
            default:
                // A diagonal move needs both speeds, so the horizontal speed goes in Para1 and the
                // vertical speed in Para2.
                var hCommand = ConvertSpeed(horizonalSpeed, MinStep, MaxStep, false); // left - right
                var vCommand = ConvertSpeed(verticalSpeed, MinStep, MaxStep, false); // up - down
                switch (direction)
                {
                    case PtzMoveDirection.UpLeft:
                        ptzCommand = UpLeftSpeed;
                        break;
                    case PtzMoveDirection.DownLeft:
                        ptzCommand = DownLeftSpeed;
                        break;
                    case PtzMoveDirection.UpRight:
                        ptzCommand = UpRightSpeed;
                        break;
                    case PtzMoveDirection.DownRight:
                        ptzCommand = DownRightSpeed;
                        break;
                    default:
                        throw new PtzControllerException("Некорректное направление движения");
                }

                QueryPtz(ptzCommand, hCommand, vCommand, 0);
                // Returns early so the single-parameter call after the switch is skipped.
                return;
        }

        QueryPtz(ptzCommand, para1);
    }

    public override void ContiniousZoomIn(int speed)
    {
        // Zoom and focus pass the caller's speed straight through, without ConvertSpeed.
        QueryPtz(ZoomInSpeed, speed);
    }

    public override void ContiniousZoomOut(int speed)
    {
        QueryPtz(ZoomOutSpeed, speed);
    }

    public override void ContiniousFocusNear(int speed)
    {
        QueryPtz(FocusNear, speed);
    }

    public override void ContiniousFocusFar(int speed)
    {
        QueryPtz(FocusFar, speed);
    }

    public override void TurnOnWiper()
    {
        // Sends a command code with no parameters, as Stop does.
        QueryPtz(2561);
    }

    public override void TurnOffWiper()
    {
        QueryPtz(2562);
    }

    private void QueryPtz(int command, int para1 = 0, int para2 = 0, int para3 = 0)
    {
        // Example: Stop gives "Json={"PTZCmd": 2305, "Para1": 0, "Para2": 0, "Para3": 0 }",
        // because 0x0901 is formatted in decimal.
        var body = string.Format(PtzJsonRequestFormat, command, para1, para2, para3);

        var uri = new PsiaRequest(ConParams, PtzApi);
        var r = WebRequestFactory.GetWebRequest(uri);
        var data = new PostDataFromStringConverter(body);

        var response = HttpTransport.GetResponseAsText(r, data, null, null);
        var status = ExtractStatus(response);
        // The request is synchronous, and any non-success status raises an exception, so callers
        // see a failed command as an exception.
        if (!status.Equals("Succeed"))
        {
            ErrorLogger.Error("Ошибка при выполнении PTZ запроса. Response: " + status + ". Full response: " + response);
            throw new PtzControllerException("Ошибка при выполнении PTZ запроса");
        }
    }

    internal static string ExtractStatus(string response)
    {
        var m = PtzMessageRegex.Match(response);
        // If nothing matches, the group's Value is an empty string. That fails the "Succeed" check
        // in QueryPtz, so a reply in an unexpected shape counts as an error.
        var status = m.Groups["status"].Value;
        return status;
    }
}
