/*
 * Exposes a remote I/O module's digital outputs. Port counts come over HTTP from
 * RemoteIoCountReader, while reading and switching outputs go through the supplied Modbus TCP
 * client. ConfigureCapabilities must run before GetOutputsStates, which reads coils from 0 up to
 * the stored output count.
 */
using System.Collections.Generic;
using Gardalor;
using Gardalor.IpDevices;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public class ModbusIoDevice : DigitalOutputsControllerBase
{
    private readonly ModbusTcpClient _modbusClient;
    private IoCounts _ioCounts;

    public ModbusIoDevice(ModbusTcpClient modbusTcpClient,
        ConnectionParameters connectionParameters)
        : base(connectionParameters)
    {
        _modbusClient = modbusTcpClient;
    }

    public override void ConfigureCapabilities()
    {
        _ioCounts = RemoteIoCountReader.GetInputsAndOutputsCount(ConParams);

        IoCapabilities.OutputsCount = _ioCounts.OutputsCount;
        IoCapabilities.InputsCount = _ioCounts.InputsCount;
        IoCapabilities.OutputsStatesRequestSupported = true;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        List<DigitalPort> buffer = _modbusClient.ReadCoils(0,
            _ioCounts.OutputsCount);

        return buffer;
    }

    public override void SetOutputState(int portNumber, int command)
    {
        // Any positive command switches the coil on, and zero or a negative value switches it off.
        // The port number is cast to ushort, so in the default unchecked context -1 becomes 65535.
        bool state = command > 0;

        _modbusClient.WriteSingleCoil((ushort) portNumber, state);
    }
}
