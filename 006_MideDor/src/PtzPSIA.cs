/*
 * Controls PTZ, zoom, focus and presets of a PSIA camera through HTTP requests with XML bodies.
 * ResolveChannelPath must run first: every request path is formatted with the stored channel id.
 * Moves and stops are PUTs of pan/tilt/zoom bodies to the continuous-move endpoint. Focus uses its
 * own body. Presets are listed by name, and each name is mapped to the camera's preset id for goto
 * requests. Paths and body formats are virtual properties, so a derived class can change endpoints
 * or XML.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Basic.Exceptions;
using Gardalor.RealTimeFrameProviding;

internal class PtzPSIA : PtzDeviceBase
{
    protected virtual string PtzChannelPath { get; } = "/PSIA/PTZ/channels/{0}";
    protected virtual string ContinuousMovePath { get; } = "/PSIA/PTZ/channels/{0}/continuous";
    protected virtual string PresetsPath { get; } = "/PSIA/PTZ/channels/{0}/presets";
    protected virtual string HomePositionPath { get; } = "/PTZCtrl/channels/{0}/homeposition/goto";
    protected virtual string GotoPresetPath { get; } = "/PSIA/PTZ/channels/{0}/presets/{1}/goto";
    protected virtual string FocusPath { get; } = "/PSIA/System/Video/inputs/channels/{0}/focus";
    protected virtual string FocusBodyFormat { get; } = "<FocusData><focus>{0}</focus></FocusData>";
    protected virtual string PtzBodyFormat { get; } = @"<PTZData><pan>{0}</pan><tilt>{1}</tilt><zoom>{2}</zoom></PTZData>";
    /// <summary>
    /// Body used for non-zoom moves; it equals PtzBodyFormat here, and a derived class can override
    /// it separately.
    /// </summary>
    protected virtual string DefaultPtzBodyFormat { get { return PtzBodyFormat; } }

    /// <summary>
    /// Maps each preset name to the camera's numeric id; it is rebuilt on every preset list
    /// request.
    /// </summary>
    private readonly Dictionary<string, int> _presetLookUp = new Dictionary<string, int>();
    private readonly ConnectionParameters _conParams;
    private readonly PsiaStreamingClient _hwrFactory;

    public PtzPSIA(ConnectionParameters conParams)
        : base(conParams)
    {
        _conParams = conParams;
        _hwrFactory = new PsiaStreamingClient(conParams);

        features.ContiniousFocusSupports = features.ManualFocusSupports = true;
        features.ZoomSupports = features.ContiniousZoomSupports = true;
        features.HomePositionSupports = true;
    }

    /// <summary>
    /// Stays null until ResolveChannelPath runs, in which case the formatted paths get an empty
    /// channel segment.
    /// </summary>
    protected string channelPath;
    public override void ResolveChannelPath()
    {
        channelPath = _hwrFactory.GetPtzChannelId(string.Format(PtzChannelPath, _conParams.ChannelNum));
    }

    private string[] GetPresetsList()
    {
        var result = new List<string>();
        _presetLookUp.Clear();
        var xmlText = SendGetRequest(string.Format(PresetsPath, channelPath));
        // A failed or empty reply is logged and gives an empty list, with the lookup already
        // cleared.
        if (string.IsNullOrEmpty(xmlText))
        {
            ErrorLogger.AddCriticalError("Ошибка при получении пресетов PTZ-камеры", "{7B7E67E4-2514-474B-A97B-4E0F5E2AC61D}");
            return result.ToArray();
        }

        var root = XDocument.Parse(xmlText);

        if (root.Root == null)
        {
            throw new ParsingException("Ошибка при чтении xml");
        }

        var ns = root.Root.GetDefaultNamespace();
        var presetNodes = root.Root.Descendants(ns + "PTZPreset");
        foreach (var node in presetNodes)
        {
            var nodeId = node.Descendants(ns + "id").FirstOrDefault();
            var nodePresetName = node.Descendants(ns + "presetName").FirstOrDefault();
            // Presets without both an id and a name are skipped. An id that fails to parse becomes
            // 0.
            if (nodeId != null && nodePresetName != null)
            {
                int id = IntParser.ParseToInt(nodeId.Value, 0);
                // Dictionary.Add throws if two presets share a name.
                _presetLookUp.Add(nodePresetName.Value, id);
                result.Add(nodePresetName.Value);
            }
        }
        return result.ToArray();
    }

    public override string[] GetPresetsNames()
    {
        presetNames = GetPresetsList();
        return presetNames;
    }

    /// <summary>
    /// num indexes the names from the last GetPresetsNames call, so that call must come first. For
    /// example, num 1 gives the second listed name, and the lookup returns its camera id.
    /// </summary>
    protected virtual int GetPresetId(int num)
    {
        return _presetLookUp[presetNames[num]];
    }

    public override void SetPresetPosition(int num)
    {
        var presetInd = GetPresetId(num);
        //Нужно искать предсеты по имени!!! Нумерация не совпадает, если предустановленны не все доступные камерой предсеты
        var requestStr = string.Format(GotoPresetPath, channelPath, presetInd);
        SendPtzRequest(requestStr);
    }

    public override void GoHome()
    {
        var requestStr = string.Format(HomePositionPath, channelPath);
        SendPtzRequest(requestStr);
    }

    public override void Stop()
    {
        var requestStr = string.Format(ContinuousMovePath, channelPath);
        var putData = BuildPtzBody(0, 0, 0);
        SendPtzRequest(requestStr, putData);
    }

    public override void ContiniousMove(int panSpeed, int tiltSpeed)
    {
        var requestStr = string.Format(ContinuousMovePath, channelPath);
        var putData = BuildPtzBody(panSpeed, tiltSpeed, 0);
        SendPtzRequest(requestStr, putData);
    }

    public override void ContiniousZoomIn(int speed)
    {
        var requestStr = string.Format(ContinuousMovePath, channelPath);
        var putData = BuildPtzBody(0, 0, speed);
        SendPtzRequest(requestStr, putData);
    }

    public override void ContiniousZoomOut(int speed)
    {
        // Zoom-out is zoom-in with the sign flipped. For example, 40 becomes -40 before
        // BuildPtzBody maps it.
        speed = -1 * speed;
        var requestStr = string.Format(ContinuousMovePath, channelPath);
        var putData = BuildPtzBody(0, 0, speed);
        SendPtzRequest(requestStr, putData);
    }

    public override void ContiniousFocusFar(int speed)
    {
        var requestStr = string.Format(FocusPath, channelPath);
        var putData = BuildFocusBody(speed);
        SendPtzRequest(requestStr, putData);
    }

    public override void ContiniousFocusNear(int speed)
    {
        // Focus-near is focus-far with the sign flipped before mapping.
        speed = -1 * speed;
        var requestStr = string.Format(FocusPath, channelPath);
        var putData = BuildFocusBody(speed);
        SendPtzRequest(requestStr, putData);
    }

    /// <summary>
    /// PUT with an XML content type. GoHome and preset goto send an empty body. The reply is not
    /// checked.
    /// </summary>
    protected void SendPtzRequest(string requestStr, string putData = "")
    {
        var descriptor = new PsiaRequest(_conParams, requestStr);
        descriptor.SetXmlContentType(true);
        var parameters = new WebRequestParameters(putData);
        var wr = WebRequestFactory.GetPutWebRequest(descriptor);

        HttpTransport.SendRequest(wr, parameters);
    }

    protected string SendGetRequest(string requestStr)
    {
        var requestFactory = new PsiaRequest(_conParams, requestStr);
        var wr = WebRequestFactory.GetHttpWebRequest(requestFactory);

        var response = HttpTransport.SendRequest(wr);
        return response;
    }

    /// <summary>
    /// Zero speeds skip mapping and stay 0, so Stop sends an all-zero body.
    /// </summary>
    protected virtual string BuildPtzBody(int panSpeed, int tiltSpeed, int zoomSpeed)
    {
        // When both pan and tilt are nonzero, they first pass through the wider mapping and then
        // through the second mapping below, which takes the first one's output.
        if (panSpeed != 0 && tiltSpeed != 0)
        {
            panSpeed = GetSpeedValue(panSpeed, 100, 30, 100, 1, true); //[-100..-30] [30..100]
            tiltSpeed = GetSpeedValue(tiltSpeed, 100, 30, 100, 1, true); //[-100..-30] [30..100]
        }

        if (panSpeed != 0 || tiltSpeed != 0)
        {
            panSpeed = GetSpeedValue(panSpeed, 60, 12, 100, 1, true); //[-60..-12] [12..60]
            tiltSpeed = GetSpeedValue(tiltSpeed, 60, 12, 100, 1, true);
        }

        var xmlFormat = DefaultPtzBodyFormat;
        // Only a nonzero zoom is mapped, and it switches the body to PtzBodyFormat.
        if (zoomSpeed != 0)
        {
            zoomSpeed = GetSpeedValue(zoomSpeed, 60, 12, 100, 1, true);
            xmlFormat = PtzBodyFormat;
        }

        var xmlStr = string.Format(xmlFormat, panSpeed, tiltSpeed, zoomSpeed);
        return xmlStr;
    }

    protected virtual string BuildFocusBody(int speed)
    {
        if (speed != 0)
        {
            speed = GetSpeedValue(speed, 60, 12, 100, 1, true); //[-60..-12] [12..60]
        }
        var xmlStr = string.Format(FocusBodyFormat, speed);
        return xmlStr;
    }
}
