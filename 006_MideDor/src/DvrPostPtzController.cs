/*
 * Drives a camera's pan, tilt, zoom, focus, iris and presets by sending XML commands to the
 * device's dvr/cmd endpoint. The requests use the HTTP method DVRPOST and a multipart form body.
 * Each control method encodes its action with PtzCommandEncoder, and MoveCameraByPtz wraps that
 * string in a PTZ element together with the channel's baud rate. Reinitialization fetches the baud
 * rate by requesting the extended.xml configuration, taking the XML inside its CDATA section and
 * reading the channel's PTZ Baudrate attribute, with 2400 as the fallback. Until Reinitialization
 * runs, commands carry a baud rate of 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Gardalor;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Ptz.Enums;

public class DvrPostPtzController : PtzControllerBase
{
    /// <summary>
    /// Multipart delimiter lines are two dashes plus the boundary, so this "------DVRBoundary"
    /// matches the "----DVRBoundary" declared in the Content-Type of CreateRequestBody; the DVR
    /// element opened here is closed by whichever body constant is appended.
    /// </summary>
    private const string MultipartBodyBegin =
        "------DVRBoundary\r\nContent-Disposition: form-data; name=\"datafile\"; filename=\"command.xml\"\r\nContent-Type: text/xml\r\n\r\n" +
        "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\" ?>" +
        "<DVR Platform=\"Hi3520\">";

    /// <summary>
    /// Format slot 0 takes the baud rate and slot 1 the encoded command string.
    /// </summary>
    private const string MultipartBodyCorpus =
        "<PTZ Baudrate=\"{0}\" Code=\"{1}\" /></DVR>";

    private const string MultipartBodyGetExtendedBaudConfiguration =
        "<GetConfiguration File=\"extended.xml\" /></DVR>";

    /// <summary>
    /// Base64 text built from the login and password once, then sent as the Basic Authorization
    /// value on every request.
    /// </summary>
    private readonly string requestAuthorizationHeader;
    private readonly IBytesMemoryManager bytesMemoryManager;
    private int baudRate;
    private readonly CgiWebClient httpRequestManager = new CgiWebClient(false);

    public DvrPostPtzController(ConnectionParameters conParams) : base(conParams)
    {
        string login = $"{conParams.Login}:{conParams.Password}\0";
        requestAuthorizationHeader = BitConverterHelper.ToBase64Ascii(login);
        bytesMemoryManager = PluginHostHolder.Host.CreateBytesMemoryManager(0x100_0000, 0x08_0000);
    }

    public override void Reinitialization()
    {
        // The baud rate is fetched first because every later command body embeds it.
        baudRate = GetBaudRate(); //baud rate
        InitializePresets(); //presets
    
        Capabilities.ManualFocusSupports = Capabilities.ContiniousFocusSupports =
            Capabilities.AutoFocusSupports = true;
        Capabilities.ManualIrisSupports = true;
        Capabilities.ZoomSupports = Capabilities.ContiniousZoomSupports = true;
    }
    
    private void InitializePresets()
    {
        // Twenty fixed presets named by their index, "0" through "19"; nothing is read from the
        // device.
        PresetNames = new string[20];
        for (int i = 0; i < 20; i++)
            PresetNames[i] = i.ToString(CultureInfo.InvariantCulture);
    }

    public override string[] GetPresetsNames()
    {
        return PresetNames;
    }

    public override void SetPresetPosition(int presetNum)
    {
        // The cast to byte keeps only the low eight bits of the preset number, so 256 would be
        // sent as 0.
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), PtzAction.CallPreset, 0, (byte)presetNum);
        
        MoveCameraByPtz(commandString);
    }

    public override void Stop()
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), PtzAction.StopAllCommands, 0, 0);

        MoveCameraByPtz(commandString);
    }

    protected override void MoveContinuous(int x, int y)
    {
        // The direction comes from the signs of x and y, and the two speeds are the ScaleSpeed
        // results cast to byte.
        var action = GetPtzAction(x, y);
        var xSpeed = (byte)ScaleSpeed(x, 0, 0x3F, false);
        var ySpeed = (byte)ScaleSpeed(y, 0, 0x3F, false);
        
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), action, xSpeed, ySpeed);

        MoveCameraByPtz(commandString);
    }
    
    protected override void ZoomInContinuous(int z)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), ZoomAction.Tele, 0, 0);

        MoveCameraByPtz(commandString);
    }

    protected override void ZoomOutContinuous(int z)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), ZoomAction.Wide, 0, 0);

        MoveCameraByPtz(commandString);
    }

    protected override void FocusFarContinuous(int fp)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), FocusAction.Far, 0, 0);
        
        MoveCameraByPtz(commandString);
    }

    protected override void FocusNearContinuous(int fp)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), FocusAction.Near, 0, 0);

        MoveCameraByPtz(commandString);
    }

    public override void SetAutoFocus()
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), FocusAction.Auto, 0, 0);

        MoveCameraByPtz(commandString);
    }

    public override void IrisOpen(int fp)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), IrisAction.Open, 0, 0);

        MoveCameraByPtz(commandString);
    }

    public override void IrisClose(int fp)
    {
        var commandString = PtzCommandEncoder.EncodeCommand(
            bytesMemoryManager, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), IrisAction.Close, 0, 0);

        MoveCameraByPtz(commandString);
    }

    private static PtzAction GetPtzAction(int x, int y)
    {
        PtzAction action;
        // Positive x maps to right and positive y to up, and mixed signs map to diagonals; for
        // example, x = -5 and y = 3 give MoveLeftUp.
        if ((x > 0) && (y == 0))
            action = PtzAction.MoveRight;
        else if ((x < 0) && (y == 0))
            action = PtzAction.MoveLeft;
        else if ((x == 0) && (y > 0))
            action = PtzAction.MoveUp;
        else if ((x == 0) && (y < 0))
            action = PtzAction.MoveDown;
        else if ((x < 0) && (y < 0))
            action = PtzAction.MoveLeftDown;
        else if ((x > 0) && (y < 0))
            action = PtzAction.MoveRightDown;
        else if ((x < 0) && (y > 0))
            action = PtzAction.MoveLeftUp;
        else action = PtzAction.MoveRightUp;
        return action;
    }

    private int GetBaudRate()
    {
        try
        {
            var fileAsString = GetBaudFileAsString();
            
            // Any exception is logged and falls through to the 2400 default, including a channel
            // number beyond the count of PTZ elements, a reply without CDATA, or malformed XML; a
            // false parse result falls through the same way.
            if (TryParseBaudRate(fileAsString, ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams), out int baudRate))
            {
                return baudRate;
            }
        }
        catch (Exception e)
        {
            Logger.WriteExceptionInfo(e, $@"Error while parsing baud rate of channel {ConnectionHelper.GetChannelNumberOneIfItIsZero(ConParams)}. Will set baud rate to {2400}");
        }
        
        return 2400;
    }

    internal static bool TryParseBaudRate(string fileAsString, int requestedChannelNo, out int baudRate)
    {
        // PTZ elements are looked up in the root's default namespace, so a document that declares
        // xmlns still matches; channel N takes the Nth PTZ element in document order, so channel 2
        // reads ptzs[1].
        var xDoc = XDocument.Parse(fileAsString);
        var xPlatformNameSpace = xDoc.Root.GetDefaultNamespace();
        var ptzs = xDoc.Root.Descendants(xPlatformNameSpace + "PTZ").ToList();
        var channelNodeValues = ptzs[requestedChannelNo - 1];

        var baudAttribute = channelNodeValues.Attribute("Baudrate");
        // TryParse on a null attribute value returns false, so a missing Baudrate attribute yields
        // false with baudRate set to 0.
        if (int.TryParse(baudAttribute?.Value, out var baudValue))
        {
            baudRate = baudValue;
            return true;
        }

        baudRate = 0;
        return false;
    }

    private string GetBaudFileAsString()
    {
        // The GetConfiguration constant closes the DVR element opened by the shared prefix, and
        // ExtractCdataContent parses the reply text.
        var requestBodyBegin = MultipartBodyBegin + MultipartBodyGetExtendedBaudConfiguration;

        var content = CreateRequestBody(requestBodyBegin);

        return ExtractCdataContent(content);
    }

    internal static string ExtractCdataContent(string request)
    {
        if (!request.Contains("<![CDATA["))
        {
            throw new ArgumentException($"Invalid baud configuration file - {request}");
        }
        
        // The value runs from the first CDATA opener to the first "]]>"; for
        // "<a><![CDATA[xyz]]></a>", start is 3, valueStart 12, end 15 and length 3, so "xyz" is
        // returned.
        var start = request.IndexOf("<![CDATA[", StringComparison.InvariantCulture);
        var end = request.IndexOf("]]>", StringComparison.InvariantCulture);
        var valueStart = start + "<![CDATA[".Length;
        var valueLength = end - valueStart;
        var value = request.Substring(valueStart, valueLength);
        
        return value;
    }

    private void MoveCameraByPtz(string commandStr)
    {
        // The reply text is not used for movement commands.
        var jsonRequest = CreatePtzRequest(commandStr);
        CreateRequestBody(jsonRequest);
    }

    private string CreatePtzRequest(string commandStr)
    {
        var ptzMsg = string.Format(MultipartBodyCorpus, baudRate, commandStr);
        var requestBodyAsString = MultipartBodyBegin + ptzMsg;
        return requestBodyAsString;
    }

    private string CreateRequestBody(string jsonRequest)
    {
        // Despite its name, this method sends the request and returns the response text; BaseUrl
        // is joined directly to "dvr/cmd", so it needs a trailing slash for the path to form
        // correctly.
        var uri = BaseUrl;
        var webRequest = (HttpWebRequest)WebRequest.Create(uri + "dvr/cmd");
        webRequest.Method = "DVRPOST";
        webRequest.Headers.Add("Authorization", "Basic " + requestAuthorizationHeader);
        // Turning off Expect100Continue sends the body without waiting for a 100 Continue reply,
        // and setting KeepAlive to false closes the connection after each command.
        webRequest.ServicePoint.Expect100Continue = false;
        webRequest.KeepAlive = false;

        var requestBody = new WebRequestData(jsonRequest);
        requestBody.ContentType = "multipart/form-data; boundary=----DVRBoundary";
        var content = httpRequestManager.DownloadString(webRequest, requestBody, null, null);
        return content;
    }
}
