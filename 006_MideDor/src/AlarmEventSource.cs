using System.Linq;
using System.Text.RegularExpressions;
using Gardalor.IpDevices.PTZ;
using Gardalor.RealTimeFrameProviding;

/// <summary>
/// Written (part devPlug68; EtroVisionPlugin.cs sets it as the EVxxxx/Nxx series' PTZ controller, CameraService's
/// ArchiveSourceProvider, declared nowhere; mended by part shells24): no EtroVision file gives PTZ commands, so the PTZ
/// CGI of the camera's own /config/*.cgi family as the NIPCA driver DLinkPtzDevice sends it (its continuous branch):
/// ptz_direction.cgi (direction, speed 5; direction=stop), ptz_home.cgi?act=go, ptz_preset_list.cgi ("presets=a,b")
/// and ptz_preset.cgi?act=go&amp;name=.
/// </summary>
internal class AlarmEventSource : PtzControllerBase
{
    public AlarmEventSource(ConnectionParameters conParams)
        : base(conParams)
    {
    }

    public override void Reinitialization()
    {
        Capabilities.HomePositionSupports = true;
        Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.All;
        PresetNames = GetPresetsNames();
    }

    public override string[] GetPresetsNames()
    {
        string list = Send("ptz_preset_list.cgi");
        Match m = Regex.Match(list ?? "", @"presets=((?<name>\b.+?)(,|$))+", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        return m.Groups["name"].Captures.Cast<Capture>().Select(c => c.Value).ToArray();
    }

    public override void SetPresetPosition(int presetIndex)
    {
        Send("ptz_preset.cgi?act=go&name=" + PresetNames[presetIndex]);
    }

    public override void MoveToHome()
    {
        Send("ptz_home.cgi?act=go");
    }

    protected override void MoveContinuous(int panSpeed, int tiltSpeed)
    {
        string direction = (tiltSpeed > 0 ? "up" : tiltSpeed < 0 ? "down" : "") + (panSpeed > 0 ? "right" : panSpeed < 0 ? "left" : "");
        Send("ptz_direction.cgi?direction=" + direction + "&speed=5");
    }

    protected override void ResetPanTilt()
    {
        Send("ptz_direction.cgi?direction=stop");
    }

    private string Send(string command)
    {
        return HttpDeviceHelper.GetTextWithOptions(Credentials, BaseUrl + "config/" + command, true, true, null, "\n");
    }
}
