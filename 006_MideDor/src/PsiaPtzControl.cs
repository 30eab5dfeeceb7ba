/*
 * Controls PTZ and focus on a PSIA camera by posting XML bodies to channel URLs. Reinitialization
 * resolves the channel path that fills the {0} slot of every URL format, so it has to run before
 * moves, presets or focus. Continuous moves keep the last pan, tilt and zoom speeds in fields and
 * resend all three together on each change; focus is sent to its own resource. A stop body is sent
 * before some changes: when one motion stops while another continues, and when a diagonal move
 * turns into a single-axis one. Preset names come from the device and are mapped to numeric ids
 * for goto requests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

internal class PsiaPtzControl : PtzControllerBase
{
    /// <summary>
    /// Null until Reinitialization; string.Format renders a null argument as empty, so earlier
    /// commands go to a URL with an empty channel segment.
    /// </summary>
    protected string ChannelPath;

    protected PsiaChannelProvider _channelProvider;

    private readonly string _stopPtzBody;

    #region ptz
    /// <summary>
    /// Current requested speeds; every continuous request carries pan, tilt and zoom together, so
    /// changing one axis resends the others unchanged.
    /// </summary>
    volatile int panPtz = 0;
    volatile int tiltPtz = 0;
    volatile int zoomPtz = 0;
    volatile int focusPtz = 0;

    /// <summary>
    /// True when the last MoveContinuous had both pan and tilt nonzero.
    /// </summary>
    private bool _resetPtzRow;

    /// <summary>
    /// Preset name to device id, rebuilt on each preset fetch; a repeated name makes Dictionary.Add
    /// throw ArgumentException.
    /// </summary>
    private readonly Dictionary<string, int> _mideDorPresets = new Dictionary<string, int>();

    public PsiaPtzControl(ConnectionParameters conParams) :
        base(conParams)
    {
        _channelProvider = CreateClient();
        // With all zeros none of the speed conversions run, so the stop body is
        // DefaultPtzBodyFormat filled with 0, 0, 0. Because it is built in the constructor, a
        // subclass override of BuildPtzBody runs before that subclass's own constructor body.
        _stopPtzBody = BuildPtzBody(0, 0, 0);
    }

    public PsiaPtzControl(ConnectionParameters conParams, CgiCommandExecutor cgiCommandExecutor) :
        base(conParams, cgiCommandExecutor)
    {
        _channelProvider = CreateClient();
        _stopPtzBody = BuildPtzBody(0, 0, 0);
    }

    protected virtual string ChannelUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + PtzPath + @"/channels/{0}"; }
    }

    protected virtual string ContinuousMoveUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + PtzPath + @"/channels/{0}/continuous"; }
    }

    protected virtual string PresetsUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + PtzPath + @"/channels/{0}/presets"; }
    }

    protected virtual string HomePositionUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + PtzPath + @"/channels/{0}/homeposition/goto"; }
    }
    protected virtual string PresetGotoUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + PtzPath + @"/channels/{0}/presets/{1}/goto"; }
    }

    #endregion

    #region focus

    /// <summary>
    /// Not built from PtzPath: focus goes to the video input resource for the same channel path.
    /// </summary>
    protected virtual string FocusUrlFormat
    {
        get { return _channelProvider.GetHttpBaseAddress + @"/System/Video/inputs/channels/{0}/focus"; }
    }

    protected virtual string FocusBodyFormat
    {
        get { return @"<FocusData><focus>{0}</focus></FocusData>"; }
    }

    #endregion
    protected virtual string PtzBodyFormat
    {
        get { return @"<PTZData><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>"; }
    }

    /// <summary>
    /// Used when zoom is 0; by default it equals PtzBodyFormat, and a subclass can give zero-zoom
    /// bodies another layout.
    /// </summary>
    protected virtual string DefaultPtzBodyFormat
    {
        get { return PtzBodyFormat; }
    }

    protected virtual string PtzPath
    {
        get { return "/PTZ"; }
    }

    public override void Reinitialization()
    {
        Capabilities.ContiniousFocusSupports = Capabilities.ManualFocusSupports = true;
        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
        Capabilities.HomePositionSupports = true;

        string channelUrl = string.Format(ChannelUrlFormat, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams));
        ChannelPath = _channelProvider.GetPtzChannel(channelUrl);
    }

    /*
     http://192.168.0.25/PSIA/PTZ/channels/1/presets
      * <PTZPresetList version="2.0" xmlns="urn:PSIA:PTZ">
            <PTZPreset>
                <id>1</id>
                <presetName>1</presetName>
                <speed>6</speed>
            </PTZPreset>
            <PTZPreset>
                <id>2</id>
                <presetName>2</presetName>
                <speed>6</speed>
            </PTZPreset>
            <PTZPreset>
                <id>3</id>
                <presetName>3</presetName>
                <speed>6</speed>
            </PTZPreset>
        </PTZPresetList>
     */

    private string[] _getPresetsList()
    {
        // The map is cleared before the request, so a failed fetch leaves it empty and the
        // returned array empty as well.
        var presets = new List<string>();
        _mideDorPresets.Clear();

        string result = ExecuteGet(string.Format(PresetsUrlFormat, ChannelPath));

        if (string.IsNullOrEmpty(result))
        {
            Logger.LogError("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
            return presets.ToArray();
        }
        XDocument xml = XDocument.Parse(result);

        if (xml.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }
        XNamespace ns = xml.Root.GetDefaultNamespace();

        var presetsList = xml.Root.Descendants(ns + "PTZPreset");
        foreach (var presetItem in presetsList)
        {
            var id = presetItem.Descendants(ns + "id").FirstOrDefault();

            var presetName = presetItem.Descendants(ns + "presetName").FirstOrDefault();


            // Presets missing either element are skipped, so names and the map stay in step.
            if (id != null && presetName != null)
            {
                var intId = Basic.ConvertHelper.StringToInt(id.Value, 0);
                _mideDorPresets.Add(presetName.Value, intId);
             
                presets.Add(presetName.Value);
            }
        }
        return presets.ToArray();
    }

    public override string[] GetPresetsNames()
    {
        // Cached so that a preset index refers to this fetch's order.
        PresetNames = _getPresetsList();
        return PresetNames;
    }

    protected virtual int GetPresetId(int presetIndex)
    {
        // The index goes to a name in the cached PresetNames and then to its id; this requires
        // GetPresetsNames to have run and the index to be in range.
        return _mideDorPresets[PresetNames[presetIndex]];
    }
    
    public override void SetPresetPosition(int presetIndex)
    {
        var presetId = GetPresetId(presetIndex);
        var address = string.Format(PresetGotoUrlFormat, ChannelPath, presetId);
        SendRequest(address, string.Empty);
    }

    public override void MoveToHome()
    {
        var address = string.Format(HomePositionUrlFormat, ChannelPath);
        SendRequest(address, string.Empty);
    }

    protected override void ResetPanTilt()
    {
        // If zoom is still running, a stop body is sent first, and then zoom is resumed alone:
        // with zoom 50 and pan 30, a stop goes out, then a body with pan 0, tilt 0 and the
        // converted zoom.
        if (zoomPtz != 0)
        {
            _resetPtz();
        }
        panPtz = tiltPtz = 0;
        _pushPtzCommand();
    }

    protected override void ResetZoom()
    {
        // Same pattern as ResetPanTilt, mirrored: an ongoing pan or tilt is stopped, then resent
        // without zoom.
        if (panPtz != 0 || tiltPtz != 0)
        {
            _resetPtz();
        }
        zoomPtz = 0;
        _pushPtzCommand();
    }

    protected override void ResetFocus()
    {
        focusPtz = 0;
        _pushFocusCommand();
    }

    protected override void MoveContinuous(int pan, int tilt)
    {
        // Checked before the fields change so that the stop goes out between the diagonal body and
        // the new one.
        _checkDiagonalReset(pan, tilt);
        tiltPtz = tilt;
        panPtz = pan;
        _pushPtzCommand();
    }

    protected override void ZoomInContinuous(int speed)
    {
        zoomPtz = speed;
        _pushPtzCommand();
    }

    protected override void ZoomOutContinuous(int speed)
    {
        // Zoom direction is carried by the sign: positive zooms in, negative zooms out. Focus uses
        // the same rule, with positive for near and negative for far.
        zoomPtz = -speed;
        _pushPtzCommand();
    }

    protected override void FocusNearContinuous(int speed)
    {
        focusPtz = speed;
        _pushFocusCommand();
    }

    protected override void FocusFarContinuous(int speed)
    {
        focusPtz = -speed;
        _pushFocusCommand();
    }

    protected void SendRequest(string commandPath, string bodyString = "")
    {
        CgiRequest2 webClient = new CgiRequest2(ConParams, commandPath);
        // Every command is an HTTP POST with Digest authentication; any response text is
        // discarded.
        webClient.SetAuthenticationType(WebRequestAuthenticationType.Digest);
        WebRequestData webPostData = new WebRequestData(bodyString);
        var webRequest = WebRequestFactory.CreatePostRequest(webClient);
        CgiExecutor.ExecuteText(webRequest, webPostData, null, null);
    }

    protected string ExecuteGet(string commandPath)
    {
        var manager = new CgiRequest2(ConParams, commandPath);
        var request = WebRequestFactory.CreateWebRequest(manager);
        var result = CgiExecutor.ExecuteText(request, null, null, null);
        return result;
    }

    protected virtual PsiaChannelProvider CreateClient()
    {
        return new PsiaChannelProvider(ConParams, null);
    }

    protected virtual string BuildPtzBody(int pan, int tilt, int zoom)
    {
        // Only diagonal moves go through the 100/30 conversion; any move with a nonzero axis then
        // goes through the 60/12 conversion. A zero speed stays 0.
        if (pan != 0 && tilt != 0)
        {
            pan = base.ConvertCamSpeed(pan, 100, 30, 100, 1, true);
            tilt = base.ConvertCamSpeed(tilt, 100, 30, 100, 1, true);
        }

        if (pan != 0 || tilt != 0)
        {
            pan = base.ConvertCamSpeed(pan, 60, 12, 100, 1, true);
            tilt = base.ConvertCamSpeed(tilt, 60, 12, 100, 1, true);
        }

        string bodyFormat = DefaultPtzBodyFormat;
        // A nonzero zoom switches to PtzBodyFormat; zero zoom uses DefaultPtzBodyFormat.
        if (zoom != 0)
        {
            zoom = base.ConvertCamSpeed(zoom, 60, 12, 100, 1, true);
            bodyFormat = PtzBodyFormat;
        }
        string bodyString = string.Format(bodyFormat, pan, tilt, zoom);
        return bodyString;
    }

    protected virtual string BuildFocusBody(int focus)
    {
        if (focus != 0)
        {
            focus = base.ConvertCamSpeed(focus, 60, 12, 100, 1, true);
        }
        string reqStr = string.Format(FocusBodyFormat, focus);
        return reqStr;
    }

    private void _pushPtzCommand()
    {
        var commandPath = string.Format(ContinuousMoveUrlFormat, ChannelPath);
        string bodyString = BuildPtzBody(panPtz, tiltPtz, zoomPtz);
        SendRequest(commandPath, bodyString);
    }

    private void _pushFocusCommand()
    {
        var commandPath = string.Format(FocusUrlFormat, ChannelPath);
        string reqStr = BuildFocusBody(focusPtz);
        SendRequest(commandPath, reqStr);
    }

    private void _checkDiagonalReset(int pan, int tilt)
    {
        // Example: a move of (20, 20) followed by (20, 0) sends a stop body before (20, 0). A move
        // of (20, 20) followed by (30, 30) sends no stop.
        bool positionResetNeeded = (pan != 0) && (tilt != 0);

        if ((_resetPtzRow) && (!positionResetNeeded))
        {
            //останавливаем движение трубки камеры
            _resetPtz();
        }
        _resetPtzRow = positionResetNeeded;
    }

    private void _resetPtz()
    {
        var commandPath = string.Format(ContinuousMoveUrlFormat, ChannelPath);
        SendRequest(commandPath, _stopPtzBody);
    }

}
