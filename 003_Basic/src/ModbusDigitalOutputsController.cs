/*
 * Drives a Modbus unit's digital outputs over a shared ModbusTcpConnection. The constructor
 * reports the unit's port counts as capabilities. Output states are read back through the
 * connection, and setting an output writes one coil at an address offset from the unit's output
 * base.
 */
using System.Collections.Generic;
using Gardalor.IpDevices.IO;
using Gardalor.RealTimeFrameProviding;

public class ModbusDigitalOutputsController : DigitalOutputsControllerBase
{
    private readonly ModbusTcpConnection _modbusTcpClient;

    private readonly ModbusDeviceInfo _modbusDeviceInfomation;

    public ModbusDigitalOutputsController(ModbusTcpConnection modbusTcpClient, ConnectionParameters connectionParameters, 
        ModbusDeviceInfo modbusDeviceInfomation)
        : base(connectionParameters)
    {
        _modbusTcpClient = modbusTcpClient;
        _modbusDeviceInfomation = modbusDeviceInfomation;
        Capabilities.OutputsCount = _modbusDeviceInfomation.OutputsCount;
        Capabilities.InputsCount = _modbusDeviceInfomation.InputsCount;
        Capabilities.OutputsStatesRequestSupported = true;
    }

    public override List<DigitalPort> GetOutputsStates()
    {
        return _modbusTcpClient.GetDigitalOutputs();
    }

    public override void SetOutput(int number, int value)
    {
        // Any positive value turns the coil on; zero or a negative value turns it off.
        var state = value > 0;

        // Example: base 16 and number 3 write coil 19. The int sum is cast to ushort, so in an
        // unchecked context values past 65535 wrap.
        var address = _modbusDeviceInfomation.OutputsBaseAddress + number;

        _modbusTcpClient.WriteCoil((ushort)address, state);
    }
}
