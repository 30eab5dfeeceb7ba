/*
 * Controls pan, tilt, zoom and presets of D-Link cameras through HTTP GET requests to their CGI
 * pages. Reinitialization must run first. It queries the model name twice, picks the control path
 * prefix and zoom speed, and fills Capabilities. For the DCS-3415 it uses fixed values; for other
 * models it reads the PTZEnabled mask from sysinfo.cgi. Every move, zoom and home request is then
 * built from Host and that prefix, with a 15000 ms timeout. Preset names are read from sysinfo.cgi
 * into PresetNames, and recall sends a stored name, not its number.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Basic.Exceptions;
using Basic.Device.Ptz.Enums;

using Gardalor.IpDevices.PTZ;

using MideDor.DevCon.DLink.Models.DLink_VCA_Series.Ptz;

/// <summary>
/// Доступ к PTZ камер D-Link
/// </summary>
public class DLinkPtzController : PtzControllerBase
{
    /// <summary>
    /// Spaces around the hyphen are allowed, so a reply containing "DCS - 5220" also matches.
    /// </summary>
    private static readonly Regex Dcs5220Regex = new Regex(@"DCS\s*-\s*5220",
        RegexOptions.IgnoreCase); // 5220
    private static readonly Regex Dcs3415Regex = new Regex(@"DCS\s*-\s*3415", 
        RegexOptions.IgnoreCase); // 3415

    /// <summary>
    /// Шаблон строки, определяющей имя пресета.
    /// </summary>
    private static readonly Regex PresetRegex = new Regex(
        @"(?m)Preset(?<presetIndex>\d+)=(?<presetName>.+?)$",
        RegexOptions.IgnoreCase | RegexOptions.Multiline);

    /// <summary>
    /// Шаблон для определения поддерживаемых функций PTZ
    /// </summary>
    private static readonly Regex PtzEnabledRegex = new Regex(
        "PTZEnabled\\s*=\\s*(?<cpbMask>\\d+)",
        RegexOptions.IgnoreCase);

    /// <summary>
    /// полный путь к страницам управления камерой с PTZ для модели 5220 отличается 
    /// на "доп строку": "/viewer"
    /// </summary>
    private string viewerPath;

    /// <summary>
    /// максимальный номер пресета
    /// </summary>
    private const int MaxPresetIndex = 20;

    /// <summary>
    /// скорость Z
    /// </summary>
    private int zoomSpeed = 2;

    public DLinkPtzController(string deviceName,
        string ptzAddress, string ptzPort)
        : base(deviceName, ptzAddress, ptzPort)
    {
    }

    /// <summary>
    /// Sets viewerPath, zoomSpeed and Capabilities, which every later request and the callers rely
    /// on.
    /// </summary>
    public override void Reinitialization()
    {
        // Reset to the default on each run so that an earlier DCS-5220 result does not carry over.
        viewerPath = "/viewer";

        // определяем имя модели
        string url = string.Format("http://{0}{1}", Host,
            "/cgi-bin/viewer/getparam.cgi?system_info_extendedmodelname");

        // An empty reply is not an error here; it just leaves the model flag false.
        string response =
            HttpDeviceHelper.GetTextWithOptions(Credentials, url,
                false, true, null, "\r\n", false, 15000);

        bool isDcs3415 = false;
        if (!string.IsNullOrEmpty(response))
        {
            isDcs3415 = Dcs3415Regex.IsMatch(response);
        }

        // The second query uses the admin path and another parameter name, and its reply is
        // checked only for the DCS-5220.
        url = string.Format("http://{0}{1}", Host,
            "/cgi-bin/admin/getparam.cgi?system.modelname");

        response =
            HttpDeviceHelper.GetTextWithOptions(Credentials, url,
                false, true, null, "\r\n", false, 15000);

        bool isDcs5220 = false;
        if (!string.IsNullOrEmpty(response))
        {
            isDcs5220 = Dcs5220Regex.IsMatch(response);
        }

        // DCS-3415
        if (isDcs3415)
        {
            // The DCS-3415 branch wins even if the 5220 query also matched; this model gets zoom
            // only, with no step or continuous pan and tilt.
            Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;
            Capabilities.SupportedStepMoveDirections = PanTiltDirection.None;
            Capabilities.ZoomSupports = true;
            Capabilities.ContiniousZoomSupports = true;

            // Sent as speedzoom=0 in every zoom URL for this model.
            zoomSpeed = 0;
        }
        else
        {
            zoomSpeed = 2;

            // если камера - DCS-5220, то подменим путь к страницам
            // управления PTZ
            if (isDcs5220)
            {
                // An empty prefix turns /cgi-bin/viewer/camctrl.cgi into /cgi-bin/camctrl.cgi for
                // this model.
                this.viewerPath = string.Empty;
            }

            Capabilities.HomePositionSupports = true;

            Capabilities.SupportedContiniousMoveDirections = PanTiltDirection.None;

            // возможности камеры можно определить с помощью запроса:
            //      /cgi-bin/sysinfo.cgi
            string sysInfo =
                CameraConfigHelper.FetchPtzCapabilities(Credentials, Host);

            // в ответе на запрос приходит PTZEnabled=NN
            string capabilityMask = PtzEnabledRegex.Match(sysInfo).Groups["cpbMask"].Value;
            // Unlike the model queries, a reply without PTZEnabled throws; FetchPtzCapabilities
            // already throws on an empty reply.
            if (string.IsNullOrEmpty(capabilityMask))
                throw new ConnectionException(
                    "Не удалось определить возможности камеры {56C3A4FF-B0F8-4DF1-B1B4-5A360E130543}");

            DLink_VCA_PtzCapanilities capabilities =
                (DLink_VCA_PtzCapanilities) Basic.ConvertHelper.StringToInt(capabilityMask, 0);

            // A mask equal to SupportsNothing aborts initialisation instead of leaving a camera
            // with no PTZ functions.
            if (capabilities == DLink_VCA_PtzCapanilities.SupportsNothing)
                throw new ConnectionException(
                    "Не удалось преобразовать возможности камеры в битовую маску {56C3A4FF-B0F8-4DF1-B1B4-5A360E130543}");

            // Pan and tilt flags are tested separately, so a pan-only camera gets just the Left
            // and Right step moves.
            if (capabilities.HasFlag(DLink_VCA_PtzCapanilities.SupportsPan))
            {
                Capabilities.SupportedStepMoveDirections |= PanTiltDirection.Left | PanTiltDirection.Right;
            }

            if (capabilities.HasFlag(DLink_VCA_PtzCapanilities.SupportsTilt))
            {
                Capabilities.SupportedStepMoveDirections |= PanTiltDirection.Up | PanTiltDirection.Down;
            }

            if (capabilities.HasFlag(DLink_VCA_PtzCapanilities.SupportsZoom))
            {
                Capabilities.ZoomSupports = true;
                Capabilities.ContiniousZoomSupports = true;
            }
        }
    }

    public override string[] GetPresetsNames()
    {
        // Для получения всех настроек устройства следует послать запорос:
        // http://<Camera’s IP address>:<HTTP port>/cgi-bin/sysinfo.cgi
        string sysInfo =
            CameraConfigHelper.FetchPtzCapabilities(Credentials, Host);

        // Each line such as Preset3=Door yields index 3 and name Door; with (?m) the lazy name
        // group stops at the line end.
        MatchCollection matches =
            PresetRegex.Matches(sysInfo);
        List<string> presetNames = new List<string>();
        foreach (Match match in matches)
        {
            int presetIndex =
                Basic.ConvertHelper.StringToInt(match.Groups["presetIndex"].Value, 0);
            // Only indices 1 to 20 are kept, in reply order, so Preset0 or Preset21 lines are
            // dropped. The list position, not the preset number, becomes the index that
            // SetPresetPosition takes.
            if (presetIndex > 0 && presetIndex <= MaxPresetIndex)
                presetNames.Add(match.Groups["presetName"].Value);
        }

        // Stored so that SetPresetPosition can check its index and look up the name.
        this.PresetNames = presetNames.ToArray();

        return this.PresetNames;
    }

    public override void SetPresetPosition(int presetIndex)
    {
        // The index is a zero-based position in PresetNames as last stored; with names Door and
        // Gate, 1 is valid and 2 throws.
        if (presetIndex < 0 || presetIndex >= this.PresetNames.Length)
            throw new ConnectionException(
                string.Format("Указан неверный номер пресета: {0}",
                presetIndex));

        // The camera recalls by name, so index 1 in that example sends recall=Gate.
        string url = string.Format("http://{0}/cgi-bin{1}/recall.cgi?recall={2}", Host,
            viewerPath, PresetNames[presetIndex]);

        HttpDeviceHelper.GetTextWithOptions(Credentials, url,
            false, true, null, "\r\n", false, 15000);
    }

    #region PTZ
    public override void MoveToHome()
    {
        // With the default prefix this requests /cgi-bin/viewer/camctrl.cgi?move=home; for the
        // DCS-5220 it requests /cgi-bin/camctrl.cgi?move=home.
        string url = string.Format("http://{0}/cgi-bin{1}/camctrl.cgi?move=home", Host,
            viewerPath);

        HttpDeviceHelper.GetTextWithOptions(Credentials, 
            url, false, true, null, "\r\n", false, 15000);
    }

    public override void StepMove(int panSpeed, int tiltSpeed)
    {
        // Only the signs of the speeds reach the camera, as a single direction word.
        string url = this.BuildMoveUrl(panSpeed, tiltSpeed);

        HttpDeviceHelper.GetTextWithOptions(Credentials,
            url, false, true, null, "\r\n", false, 15000);
    }

    protected override void ZoomInContinuous(int speed)
    {
        // Continuous zoom sends a single zoom step request at the stored zoomSpeed.
        this.StepZoomIn(speed);
    }

    protected override void ZoomOutContinuous(int speed)
    {
        this.StepZoomOut(speed);
    }

    public override void StepZoomOut(int speed)
    {
        // /cgi-bin/viewer/camctrl.cgi?channel=0&zoom=wide&speedzoom=2
        string url = this.BuildZoomUrl(ZoomAction.Wide);

        HttpDeviceHelper.GetTextWithOptions(Credentials,
            url, false, true, null, "\r\n", false, 15000);
    }

    public override void StepZoomIn(int speed)
    {
        // /cgi-bin/viewer/camctrl.cgi?channel=0&zoom=tele&speedzoom=2
        string url = this.BuildZoomUrl(ZoomAction.Tele);

        HttpDeviceHelper.GetTextWithOptions(Credentials,
            url, false, true, null, "\r\n", false, 15000);
    }

    private string BuildZoomUrl(ZoomAction zoomAction)
    {
        string zoomDirection = null;
        // Only Tele and Wide set a direction; any other value leaves zoom= empty in the query.
        switch (zoomAction)
        {
            case ZoomAction.Tele:
                zoomDirection = "tele";
                break;

            case ZoomAction.Wide:
                zoomDirection = "wide";
                break;
        }

        // Zoom uses the model's control path, as the moves do, and channel 0.
        string query = string.Format("/cgi-bin{0}/camctrl.cgi?channel=0&zoom={1}&speedzoom={2}", viewerPath, zoomDirection,
            this.zoomSpeed);

        return string.Format("http://{0}{1}", Host,
            query);
    }

    private string BuildMoveUrl(int panSpeed, int tiltSpeed)
    {
        string direction = null;

        // Pan is checked before tilt, so panSpeed 3 with tiltSpeed -2 moves right only; each
        // request carries one direction.
        if (panSpeed > 0)
        {
            direction = "right";
        }
        else if (panSpeed < 0)
        {
            direction = "left";
        }
        else if (tiltSpeed > 0)
        {
            direction = "up";
        }
        else if (tiltSpeed < 0)
        {
            direction = "down";
        }
        else
        {
            // With both speeds zero there is no direction to send, so the request is refused.
            throw new ConnectionException(
                string.Format("Попытка движения с нулевой скоростью"));
        }

        string url = string.Format("http://{0}/cgi-bin{1}/camctrl.cgi?move={2}", Host,
            viewerPath, direction);

        return url;
    }
    #endregion
}
