/*
 * Declares the default Modbus TCP port 502 and a TCP port descriptor that uses it for both port
 * values.
 */
using System.Net.Sockets;
using Gardalor.IpDevices.NetworkPorts;


public static class ModbusPorts
{
    public const int DefaultPort = 502;

    public static readonly ExternalNetworkPortDescriptor ModbusPortDescriptor = new ExternalNetworkPortDescriptor(
        DefaultPort,
        DefaultPort,
        "Caldabex6xxxDetectionPortName",
        null,
        NetworkPortType.Tcp,
        ProtocolType.Tcp);
}
