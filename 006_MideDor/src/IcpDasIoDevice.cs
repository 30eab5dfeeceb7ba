/*
 * Wraps a remote I/O module. LoadPortCounts reads the input and output counts over HTTP through
 * IoPortCountReader and caches them, and outputs are then read and set through the Modbus TCP
 * client. LoadPortCounts must run before GetOutputsStates, because the length of that read comes
 * from the cached counts.
 */
using Gardalor.IpDevices.IO;

public class IcpDasIoDevice : IoDeviceBase
{
    private readonly ModbusTcpClient _modbusTcpClient;
    private InputsAndOutputsCount _inputAndOutputPortsCount;

    public IcpDasIoDevice(ModbusTcpClient modbusTcpClient,
                          Gardalor.RealTimeFrameProviding.ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
        _modbusTcpClient = modbusTcpClient;
    }

    public override void LoadPortCounts()
    {
        _inputAndOutputPortsCount = IoPortCountReader.GetInputsAndOutputsCount(ConParams);
        DeviceCapabilities.OutputsCount = _inputAndOutputPortsCount.OutputsCount;
        DeviceCapabilities.InputsCount = _inputAndOutputPortsCount.InputPortsCount;
        DeviceCapabilities.OutputsStatesRequestSupported = true;
    }

    public override System.Collections.Generic.List<DigitalPort> GetOutputsStates()
    {
        // Reads OutputsCount consecutive output states, starting at address 0.
        var outputsStates = _modbusTcpClient.ReadOutputStatesFromOutputsPort(0, _inputAndOutputPortsCount.OutputsCount);

        return outputsStates;
    }

    public override void SetOutputState(int port, int state)
    {
        // Any positive state turns the output on. Zero or a negative value turns it off.
        var stateFlag = (state > 0);
        _modbusTcpClient.SetOutputState((ushort)port, stateFlag);
    }
}
