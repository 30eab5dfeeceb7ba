/*
 * Exposes the device's digital outputs through the controller base. Each set request and each
 * state read goes straight to the IOClient, which does the HTTP work.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

internal class DigitalOutputsAdapter : DigitalOutputsControllerBase
{
    private readonly IOClient _ioClient;

    public DigitalOutputsAdapter(ConnectionParameters conParams, IOClient ioClient)
        : base(conParams)
    {
        _ioClient = ioClient;
        
        // This is set to true because GetOutputsStates is served by a live read of the device
        // status page.
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override void SetOutput(int digitalOutputNumber, int value)
    {
        _ioClient.SetOutput(digitalOutputNumber, value);
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        return _ioClient.GetDigitalOutputs();
    }
}
