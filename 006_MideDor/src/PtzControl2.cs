/*
 * Controls a PTZ camera with HTTP PUT requests built from the URL and XML format properties, which
 * subclasses can override. ConfigureCapabilities must run first, because it resolves PtzBaseUrl,
 * the value every later URL uses as its channel segment. Pan, tilt and zoom speeds are kept in
 * fields, and each change re-sends all three in one continuous-move body; focus has its own
 * request. GetPresetsNames reloads the presets and fills a name-to-id map that SetPresetPosition
 * later reads by index.
 */
using System.Collections.Generic;
using System.Linq;
using Gardalor.RealTimeFrameProviding;
using Basic.Exceptions;

class PtzControl2 : PtzControllerBase
{
    protected string PtzBaseUrl;

    protected PsiaClient Client;

    private readonly string _stopBody;

    /// <summary>
    /// Volatile so that a send reads the latest speed written by any thread.
    /// </summary>
    private volatile int _panSpeed;

    private volatile int _tiltSpeed;
    private volatile int _zoomSpeed;

    private volatile int _focusSpeed;

    /// <summary>
    /// True only while the last pan/tilt move had both axes non-zero; UpdatePanTiltState sets it.
    /// </summary>
    private bool _isPanTiltMoving;

    private readonly Dictionary<string, int> _presetIds =
        new Dictionary<string, int>();

    public PtzControl2(ConnectionParameters conParams)
        : base(conParams)
    {
        Client = CreateClient();
        // Built by a virtual call in the constructor, as is Client, so overrides of BuildPtzBody
        // and CreateClient run before a derived constructor body. With all speeds zero, no scaling
        // happens and PanTiltBodyFormat is used.
        _stopBody = BuildPtzBody(0, 0, 0);
    }

    protected virtual string ChannelUrlFormat
    {
        get { return Client.PathPrefix + PtzPathSegment + "/channels/{0}"; }
    }

    protected virtual string ContinuousUrlFormat
    {
        get { return Client.PathPrefix + PtzPathSegment + "/channels/{0}/continuous"; }
    }

    protected virtual string PresetsUrlFormat
    {
        get { return Client.PathPrefix + PtzPathSegment + "/channels/{0}/presets"; }
    }
    protected virtual string HomeGotoUrlFormat
    {
        get { return Client.PathPrefix + PtzPathSegment + "/channels/{0}/homeposition/goto"; }
    }

    protected virtual string PresetGotoUrlFormat
    {
        get { return Client.PathPrefix + PtzPathSegment + "/channels/{0}/presets/{1}/goto"; }
    }

    protected virtual string FocusUrlFormat
    {
        get { return Client.PathPrefix + "/System/Video/inputs/channels/{0}/focus"; }
    }

    protected virtual string FocusBodyFormat
    {
        get { return "<FocusData><focus>{0}</focus></FocusData>"; }
    }

    protected virtual string PtzBodyFormat
    {
        get { return "<PTZData><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>"; }
    }

    protected virtual string PanTiltBodyFormat
    {
        get { return PtzBodyFormat; }
    }

    protected virtual string PtzPathSegment
    {
        get { return "/PTZ"; }
    }

    public override void ConfigureCapabilities()
    {
        PtzCapabilities.ContiniousFocusSupports = PtzCapabilities.ManualFocusSupports = true;
        PtzCapabilities.ZoomSupports = PtzCapabilities.ContiniousZoomSupports = true;
        PtzCapabilities.HomePositionSupports = true;

        var ptzUrl = string.Format(ChannelUrlFormat, ConParams.ChannelNum);
        // The URL format takes ChannelNum here, but the later formats put the returned PtzBaseUrl
        // in the same {0} slot.
        PtzBaseUrl = Client.GetPtzChannelId(ptzUrl);
    }

    private string[] LoadPresets()
    {
        var toReturn = new List<string>();
        // Cleared first, so on an empty reply both the map and the returned array end up empty.
        _presetIds.Clear();

        var url = string.Format(PresetsUrlFormat, PtzBaseUrl);
        var content = SendGetRequest(url);
        if (string.IsNullOrEmpty(content))
        {
            Logger.LogError("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
            return toReturn.ToArray();
        }

        var doc = System.Xml.Linq.XDocument.Parse(content);
        if (doc.Root == null)
            throw new ParsingException("Ошибка при чтении xml");

        var ns = doc.Root.GetDefaultNamespace();
        var presets = doc.Root.Descendants(ns + "PTZPreset");
        foreach (System.Xml.Linq.XElement preset in presets)
        {
            System.Xml.Linq.XElement id = preset.Descendants(ns + "id").First();
            System.Xml.Linq.XElement name = preset.Descendants(ns + "presetName").First();
            if (id != null && name != null)
            {
                var nId = Basic.ConvertHelper.StringToInt(id.Value, 0);
                // Dictionary.Add throws on a second preset with the same name.
                _presetIds.Add(name.Value, nId);
                toReturn.Add(name.Value);
            }
        }
        return toReturn.ToArray();
    }

    public override string[] GetPresetsNames()
    {
        PresetNames = LoadPresets();
        return PresetNames;
    }

    protected virtual int GetPresetId(int indexPresetName)
    {
        // The index refers to PresetNames from the last GetPresetsNames call, so presets must be
        // loaded before SetPresetPosition.
        return _presetIds[PresetNames[indexPresetName]];
    }

    public override void SetPresetPosition(int presetNum)
    {
        var nId = GetPresetId(presetNum);
        var url = string.Format(PresetGotoUrlFormat, PtzBaseUrl, nId);
        SendPtzRequest(url);
    }

    public override void MoveToHome()
    {
        var url = string.Format(HomeGotoUrlFormat, PtzBaseUrl);
        SendPtzRequest(url);
    }

    protected override void StopPanTilt()
    {
        // A running zoom is stopped first. The body is then re-sent with pan and tilt at zero and
        // the current zoom speed, so the zoom carries on alone.
        if (_zoomSpeed != 0)
            SendStop();

        _tiltSpeed = _panSpeed = 0;
        SendContinuousMove();
    }

    protected override void StopZoom()
    {
        // Mirrors StopPanTilt: pan or tilt is stopped, then resumed with zoom at zero.
        if (_panSpeed != 0 || _tiltSpeed != 0)
            SendStop();

        _zoomSpeed = 0;
        SendContinuousMove();
    }

    protected override void StopFocus()
    {
        _focusSpeed = 0;
        SendFocus();
    }

    protected override void MovePanTilt(int horVelocity, int verVelocity)
    {
        // Runs before the new speeds are stored and sent, so any stop it issues comes before the
        // new move.
        UpdatePanTiltState(horVelocity, verVelocity);

        _panSpeed = horVelocity;
        _tiltSpeed = verVelocity;
        SendContinuousMove();
    }

    protected override void ZoomTele(int speed)
    {
        _zoomSpeed = speed;
        SendContinuousMove();
    }

    protected override void ZoomWide(int speed)
    {
        // Wide is a negative zoom speed, just as far focus is a negative focus speed.
        _zoomSpeed = -speed;
        SendContinuousMove();
    }

    protected override void FocusNear(int speed)
    {
        _focusSpeed = speed;
        SendFocus();
    }

    protected override void FocusFar(int speed)
    {
        _focusSpeed = -speed;
        SendFocus();
    }

    protected void SendPtzRequest(string url, string postStr = "")
    {
        var request = new RequestSettings(ConParams, url);
        request.SetPutMethod(true);

        var webRequest = WebRequestFactory.CreatePutRequest(request);
        var stream = new RequestBody(postStr);
        // The reply is ignored. Goto calls pass no body, so postStr stays empty.
        Requester.SendRequest(webRequest, stream, null, null);
    }

    protected string SendGetRequest(string url)
    {
        var request = new RequestSettings(ConParams, url);

        var webRequest = WebRequestFactory.CreateGetRequest(request);
        string content = Requester.SendRequest(webRequest, null, null, null);
        return content;
    }

    protected virtual PsiaClient CreateClient()
    {
        return new PsiaClient(ConParams);
    }

    protected virtual string BuildPtzBody(int horSpeed, int verSpeed, int zoom)
    {
        // A diagonal move is scaled twice, first with the 100/30 arguments and then with the 60/12
        // ones. A move with only one non-zero axis gets only the second scaling.
        if (horSpeed != 0 && verSpeed != 0)
        {
            horSpeed = ScaleSpeed(horSpeed, 100, 30, 100, 1, true);
            verSpeed = ScaleSpeed(verSpeed, 100, 30, 100, 1, true);
        }

        if (horSpeed != 0 || verSpeed != 0)
        {
            horSpeed = ScaleSpeed(horSpeed, 60, 12, 100, 1, true);
            verSpeed = ScaleSpeed(verSpeed, 60, 12, 100, 1, true);
        }

        string format = PanTiltBodyFormat;
        // Zoom is scaled and PtzBodyFormat is used only when zoom is non-zero. The two formats are
        // identical unless PanTiltBodyFormat is overridden.
        if (zoom != 0)
        {
            zoom = ScaleSpeed(zoom, 60, 12, 100, 1, true);
            format = PtzBodyFormat;
        }

        var result = string.Format(format, horSpeed, verSpeed, zoom);
        return result;
    }

    protected virtual string BuildFocusBody(int f)
    {
        if (f != 0)
        {
            f = ScaleSpeed(f, 60, 12, 100, 1, true);
        }

        string result = string.Format(FocusBodyFormat, f);
        return result;
    }

    private void SendContinuousMove()
    {
        var url = string.Format(ContinuousUrlFormat, PtzBaseUrl);
        string monoXml = BuildPtzBody(_panSpeed, _tiltSpeed, _zoomSpeed);
        SendPtzRequest(url, monoXml);
    }

    private void SendFocus()
    {
        var url = string.Format(FocusUrlFormat, PtzBaseUrl);
        string monoFocus = BuildFocusBody(_focusSpeed);
        SendPtzRequest(url, monoFocus);
    }

    private void UpdatePanTiltState(int horVelocity, int verVelocity)
    {
        // bMonoMove is true only when both axes are non-zero. Leaving such a move for a
        // single-axis move or a stop sends a full stop first.
        var bMonoMove = (horVelocity != 0 && verVelocity != 0);
        if (_isPanTiltMoving && !bMonoMove)
            SendStop();
        _isPanTiltMoving = bMonoMove;
    }

    private void SendStop()
    {
        var url = string.Format(ContinuousUrlFormat, PtzBaseUrl);
        SendPtzRequest(url, _stopBody);
    }
}
