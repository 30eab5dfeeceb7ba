/*
 * Exposes a device's two digital outputs through ProtectDeviceClient. Reading states fetches the
 * status XML and parses it, and setting a state sends the port number to the LED command.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Basic;
using Basic.Config;
using Basic.Logging;
using Basic.Threading;

public class ProtectIoPorts : DigitalOutputsControllerBase
{
    private readonly ProtectDeviceClient _deviceClient;

    public ProtectIoPorts(ProtectDeviceClient deviceClient)
    {
        _deviceClient = deviceClient;

        // Two outputs are declared, and querying their states is supported.
        _devCamStatus.OutputsCount = 2;
        _devCamStatus.OutputsStatesRequestSupported = true;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        var statusStr = _deviceClient.GetStatusXml();
        return IoStatusParser.ParseOutputs(statusStr);
    }

    public override void SetOutputState(int num, int state)
    {
        // Only num is sent, as the led query value.
        _deviceClient.SetLedState(num);
    }
}
