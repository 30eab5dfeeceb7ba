/*
 * Reads one 16-bit Modbus register at the given address.
 */
using System.IO.Ports;

namespace DordeTec.Watchdog
{
    internal interface IModbusReader
    {
        ushort ReadRegister(ushort registerAddress);
    }
}
