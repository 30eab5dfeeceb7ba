/*
 * Fixed serial settings for the Modbus link: 19200 baud, 8 data bits, no parity, one stop bit and
 * a two-second timeout, plus COM naming and a 256 id bound.
 */
using System.IO.Ports;

namespace DordeTec.Watchdog
{
    internal static class SerialPortParameters
    {
        public const int BaudRate = 19200;
        public const int DataBits = sizeof(byte) * 8;           // 8
        public const Parity Parity = Parity.None;
        public const StopBits StopBits = StopBits.One;
        public const int TimeoutMs = 2000;
        public const int SerialPortMaxId = 256;
        public const string ComString = "COM";
    }
}
