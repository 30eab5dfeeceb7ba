/*
 * Talks to an IP power switch through its web pages and authenticates each request with a cookie
 * built from the password. IpPowerClient fetches /setname.htm to recognise the 9212 model. It
 * downloads the I/O pages as HTML, parses them with regular expressions into port lists, and
 * builds the form body that applies port settings. IpPowerDigitalOutputs runs a read-modify-write
 * cycle: it reads every port, changes one, and posts all of them back to /tgi/iocontrol.tgi. The
 * device type is fetched once, on first use, and decides whether any page is requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic;
using Basic.Device.Alarm.DigitalOutputs;
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using WebRequest = System.Net.WebRequest;

public class IpPowerClient {
    private readonly CgiWebClient _requestSender;
    private readonly ConnectionParameters _connectionParameters;
    private const string IoControlUrl = "/tgi/iocontrol.tgi";
    private const string IoReadUrl = "/ioreadr.htm";
    private const string SetNameUrl = "/setname.htm";
    /// <summary>
    /// Captures the value attribute that closes a table cell, quoted or not; ParseDigitalPorts
    /// treats each capture as one port's state.
    /// </summary>
    private static readonly Regex StateRegex = new Regex("value=\"?(?<state>([^\"\"]*))\"?></td>");
    private const string Model9212Marker = "9212";
    public const int PortCount = 8;
    /// <summary>
    /// Matches only radio buttons followed by CHECKED, so each radio group yields just its selected
    /// value.
    /// </summary>
    private static readonly Regex RadioRegex = new Regex(@"TYPE=""radio""\s*NAME=""(?<name>[^""""]*)""\w*\s*VALUE=""(?<value>([^""""]*))\S*\s*CHECKED(?<checked>)");
    /// <summary>
    /// Matches input elements with a name and a value; ParseTimeSets keeps only those whose name
    /// holds _ts and whose value is an integer.
    /// </summary>
    private static readonly Regex InputRegex = new Regex("input\\s*NAME=\"(?<name>[^\"\"]*)\"\\w*\\s*VALUE=\"(?<value>([^\"\"]*))");
    public enum PortType {
        DigitalInput,
        DigitalOutput
    }

    public enum IpPowerDevType {
        Undefined,
        IpPowerV9212 = 9212
    }

    /// <summary>
    /// Leaves the sender and connection parameters unset, so only members that send no request work
    /// on such an instance.
    /// </summary>
    public IpPowerClient() {
    }

    public IpPowerClient(ConnectionParameters connectionParameters, CgiWebClient commandExecutor) {
        _requestSender = commandExecutor;
        _connectionParameters = connectionParameters;
    }

    public IpPowerDevType GetDeviceType() {
        var requestParameters = new RequestSettings(_connectionParameters, SetNameUrl);
        requestParameters.Cookie = BuildAuthCookie(_connectionParameters.Password);
        var webRequest = WebRequestFactory.CreateGetRequest(requestParameters);
        var xmlString = _requestSender.DownloadString(webRequest, null, null, null);
        return ParseDeviceType(xmlString);
    }

    public IpPowerDevType ParseDeviceType(string xmlString) {
        if(string.IsNullOrEmpty(xmlString))
            return IpPowerDevType.Undefined;
        // An occurrence of 9212 anywhere in the page, in any case, identifies the model.
        if(xmlString.IndexOf(Model9212Marker, StringComparison.InvariantCultureIgnoreCase) != -1) {
            return IpPowerDevType.IpPowerV9212;
        }

        return IpPowerDevType.Undefined;
    }

    public string BuildAuthCookie(string pwd) {
        return $"admin={pwd}; Taifatech=yes";
    }

    /// <summary>
    /// Returns the downloaded page HTML. It returns null when the type is Undefined or the page
    /// came back empty, and an empty string for any other port type.
    /// </summary>
    public string GetPortUrl(IpPowerDevType controllerType, PortType portType) {
        if(portType == PortType.DigitalInput)
            return GetInputStatesPage(controllerType);
        if(portType == PortType.DigitalOutput)
            return GetOutputStatesPage(controllerType);
        return string.Empty;
    }

    /// <summary>
    /// Names were lowercased while parsing and are uppercased here. A port p61 with PortValue 1,
    /// ChannelNumber 5 and SequenceNumber 0 adds P61=On&amp;P61_TS=5&amp;P61_TC=Off&amp;.
    /// ButtonName=Apply always ends the body, so it is never empty, even for an empty list.
    /// </summary>
    public string BuildSetPayload(List<PortSettings> localIoList) {
        var message = string.Empty;
        foreach(var port in localIoList) {
            var portValue = port.PortValue == 1 ? "On" : "Off";
            var portCycle = port.SequenceNumber == 1 ? "On" : "Off";
            message += $"{port.PortName.ToUpper()}={portValue}&{port.PortName.ToUpper()}_TS={port.ChannelNumber}&{port.PortName.ToUpper()}_TC={portCycle}&";
        }
        message += "ButtonName=Apply";
        return message;
    }

    public static List<PortSettings> ParsePortStates(string response) {
        var portInfo = new List<PortSettings>();
        // Order matters: radio parsing creates the port entries, and timer values attach only to
        // entries that already exist.
        ParseRadioPorts(response, ref portInfo);
        ParseTimeSets(response, ref portInfo);
        return portInfo;
    }

    public static List<DigitalPort> ParseDigitalPorts(string htmlResponse) {
        var digitalPorts = new List<DigitalPort>();
        var portIndex = 0;
        var thMatches = StateRegex.Matches(htmlResponse);
        // Ports are numbered from 0 in match order, and any state other than on counts as 0.
        foreach(Match th in thMatches) {
            var state = th.Groups["state"].Value.ToLower();
            var stateValue = state.Equals("on") ? 1 : 0;
            var port = new DigitalPort(portIndex, stateValue);
            digitalPorts.Add(port);
            portIndex++;
        }
        return digitalPorts;
    }

    private string GetInputStatesPage(IpPowerDevType controllerType) {
        if(controllerType != IpPowerDevType.Undefined)
            return RequestPage(IoReadUrl);

        return null;
    }

    private string GetOutputStatesPage(IpPowerDevType controllerType) {
        if(controllerType != IpPowerDevType.Undefined)
            return RequestPage(IoControlUrl);

        return null;
    }

    private string RequestPage(string requestUrl) {
        var requestParameters = new RequestSettings(_connectionParameters, requestUrl);
        requestParameters.Cookie = BuildAuthCookie(_connectionParameters.Password);
        var webRequest = WebRequestFactory.CreateGetRequest(requestParameters);
        var response = _requestSender.DownloadString(webRequest, null, null, null);
        if(string.IsNullOrEmpty(response)) {
            ErrorLogger.LogError("Не удалось получить состояния портов 1-8 IpPower");
            return null;
        }
        return response;
    }

    private static void ParseRadioPorts(string response, ref List<PortSettings> portInfo) {
        var matches = RadioRegex.Matches(response);
        foreach(Match th in matches) {
            var portName = th.Groups["name"].Value.ToLower();
            var state = th.Groups["value"].Value.ToLower();
            var stateValue = state.Equals("on") ? 1 : 0;
            var port = new PortSettings {
                PortName = portName,
                PortValue = stateValue
            };
            // A _tc radio creates no port; its state sets SequenceNumber on an existing one. For
            // p61_tc, the prefix p61 is matched by substring, so the first port whose name
            // contains it is taken. A _tc radio seen before its port is dropped.
            if(portName.Contains("_tc")) {
                var portIndex = portName.Split('_')[0];
                var tcValue = state.Contains("on") ? 1 : 0;
                if(portInfo.Any(info => info.PortName.Contains(portIndex))) {
                    var existedPort = portInfo.First(info => info.PortName.Contains(portIndex));
                    existedPort.SequenceNumber = tcValue;
                }
            } else {
                portInfo.Add(port);
            }
        }
    }

    private static void ParseTimeSets(string response, ref List<PortSettings> portInfo) {
        var matches = InputRegex.Matches(response);
        foreach(Match th in matches) {
            var portName = th.Groups["name"].Value.ToLower();
            var stateValue = th.Groups["value"].Value.ToLower();
            // The value becomes the ChannelNumber of the first port whose name contains the text
            // before the underscore.
            if(int.TryParse(stateValue, out var timeSetValue) && portName.Contains("_ts")) {
                var portIndex = portName.Split('_')[0];
                if(portInfo.Any(info => info.PortName.Contains(portIndex))) {
                    var existedPort = portInfo.First(info => info.PortName.Contains(portIndex));
                    existedPort.ChannelNumber = timeSetValue;
                }
            }
        }
    }
}
internal class IpPowerDigitalOutputs : DigitalOutputsControllerBase {
    private readonly IpPowerClient _client;
    /// <summary>
    /// The device-type request happens on the first port read, not in the constructor, and only
    /// once.
    /// </summary>
    private readonly Lazy<IpPowerClient.IpPowerDevType> _deviceType;
    private const string IoControlUrl = "/tgi/iocontrol.tgi";
    public IpPowerDigitalOutputs(ConnectionParameters conParams) : base(conParams) {
        _client = new IpPowerClient(conParams, this.CommandExecutor);
        _deviceType = new Lazy<IpPowerClient.IpPowerDevType>(_client.GetDeviceType);
        this.Capabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutput(int portIndex, int portValue) {
        var localIoList = GetPortList();
        // A failed page read or an index past the parsed ports leaves the output unchanged and
        // raises no error.
        if(localIoList == null || localIoList.Count <= portIndex) {
            return;
        }

        // Only this port changes; the payload lists every port, so the others are sent back with
        // the states just read.
        localIoList[portIndex].PortValue = portValue;
        var payload = _client.BuildSetPayload(localIoList);
        if(string.IsNullOrEmpty(payload)) {
            throw new DigitalOutputsControllerException($"Не удалось преобразовать в полезную нагрузку");
        }
        var webUrlCommandExecutor = new CgiWebClient();
        string behaviour;
        // A failed post is logged and swallowed, while an empty reply is reported by the exception
        // below.
        try {
            behaviour = HttpRequestExecutor.ExecutePostRequest(webUrlCommandExecutor, ConParams, IoControlUrl, payload);
        } catch(Exception ex) {
            ErrorLogger.LogError(ex, "execute post request");
            return;
        }
        if(string.IsNullOrEmpty(behaviour)) {
            // portIndex is zero-based, so the message shows it plus one.
            throw new DigitalOutputsControllerException($"Не удалось установить состояние {portValue} выхода {portIndex + 1}");
        }
    }

    public override List<DigitalPort> GetOutputsStates() {
        var localIoList = GetPortList();
        int portIndex = 0;
        // The counter captured by the lambda numbers ports from 0 in list order, and ToList runs
        // the lambda once per port.
        return localIoList.Select(port =>
            new DigitalPort(portIndex++, port.PortValue)).ToList();
    }

    private List<PortSettings> GetPortList() {
        var response = _client.GetPortUrl(_deviceType.Value, IpPowerClient.PortType.DigitalOutput);
        if(response == null)
            return null;
        var localIoList = IpPowerClient.ParsePortStates(response);
        return localIoList;
    }
}
