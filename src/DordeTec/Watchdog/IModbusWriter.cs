/*
 * Writes one value, or consecutive values, starting at a Modbus register address.
 */
using System.IO.Ports;

namespace DordeTec.Watchdog
{
    internal interface IModbusWriter
    {
        void WriteToRegister(ushort registerAddress, ushort value);
        void WriteToRegisters(ushort registerAddress, ushort[] values);
    }
}
