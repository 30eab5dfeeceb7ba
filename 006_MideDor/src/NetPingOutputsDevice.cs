/*
 * Drives NetPing digital outputs and relays through HTTP CGI requests. The constructor creates a
 * state reader that shares this controller's CommandExecutor and queries the device type once.
 * That cached type is then used for every state read.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;
using Basic.Device.Alarm.DigitalOutputs;

internal class NetPingOutputsDevice : DigitalOutputsControllerBase {
    private readonly NetPingStateReader _stateReader;
    private readonly NetPingStateReader.NetPingDevType _devType;

    public NetPingOutputsDevice(ConnectionParameters conParams)
        : base(conParams) {
        _stateReader =
            new NetPingStateReader(conParams,CommandExecutor);
        // This call goes to the device from inside the constructor, so building the controller
        // needs the device to be reachable.
        _devType=  _stateReader.GetDeviceType();
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutput(int outputIndex, int state) {
        string path;
        // Indexes 0 to 15 address io1 to io16; 16 and above address relays, counted from r1. For
        // example, index 17 produces "/relay.cgi?r2=state".
        if (outputIndex >= 16) {
            path = string.Format("/relay.cgi?r{0}={1}", outputIndex + 1 - 16, state);
        }
        else {
            path = string.Format("/io.cgi?io{0}={1}", outputIndex + 1, state);
        }

        WebRequest web = WebRequestFactory.CreateGetRequest(new RequestSettings(ConParams,path));
        string ans = CommandExecutor.DownloadString(web);
        // Success requires "ok" somewhere in the reply, in any letter case. An empty reply or any
        // other text throws.
        if (string.IsNullOrEmpty(ans) || ans.IndexOf("ok", StringComparison.InvariantCultureIgnoreCase) == -1)
            throw new DigitalOutputsControllerException(string.Format("Не удалось установить состояние {0} выхода {1}", state, outputIndex + 1));
    }

    /// <summary>
    /// Returns null when the port state string can't be read. Otherwise it returns the parsed
    /// digital outputs followed by any relay pins.
    /// </summary>
    public override List<DigitalPort> GetOutputsStates() {
        string portsState=_stateReader.GetPortsState(_devType);
        if(portsState==null)
            return null;
        var result= NetPingStateReader.ParsePortsState(portsState,NetPingStateReader.PortType.DigitalOutput);
        var relayStates= _stateReader.GetPinsInfo(_devType);
        if (relayStates != null && relayStates.Count > 0) {
            result.AddRange(relayStates);
        }
        return result;
    }
}
