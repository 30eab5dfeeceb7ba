using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Gardalor;

namespace DordeTec.Watchdog
{
    /// <summary>What the server tells the watchdog (WatchdogWriter: its holding registers).</summary>
    internal interface IWatchdogWriter
    {
        void WriteToRestartTimer(int value);
        void WriteAboutShutdown();
        void WriteAboutReboot();
        void WriteAboutOk();
        void WriteAboutArchiveWritingError();
        void WriteProcessorUsage(int cpuUsageInPercents);
        void WriteMemoryUsage(int memoryUsageInPercents);
        void WriteProcessorTemperature(int processorTemperature);
        void WriteCurrentSystemTime(DateTime currentTimeUtc);
        void WriteToGrantAllRegister();
    }

    internal static class WatchdogParameters
    {
        public static readonly IMcLogger WatchdogLogger = ErrorLogger.GetLogger("Watchdog");

        /// <summary>The watchdog's Modbus address on its serial line (a value chosen: the first slave address).</summary>
        public const byte SlaveAddress = 1;
    }

    internal static class ModbusHelper
    {
        /// <summary>
        /// A time as the watchdog's registers hold it: year, month, day, hour, minute, second, a register each.
        /// </summary>
        public static ushort[] DateTimeToUshorts(DateTime time)
        {
            return new[] { (ushort)time.Year, (ushort)time.Month, (ushort)time.Day, (ushort)time.Hour, (ushort)time.Minute, (ushort)time.Second };
        }

        /// <summary>Modbus RTU's CRC-16 (polynomial 0xA001, start 0xFFFF), low byte first on the line.</summary>
        public static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (var i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }

    internal static class ModbusFabrique
    {
        /// <summary>
        /// The watchdog on the first serial port (COM1..COM256) whose device answers a read of register 0; throws when
        /// none does (a computer without a watchdog).
        /// </summary>
        public static IModbusWriter CreateModbusWriter()
        {
            foreach (var portName in SerialPort.GetPortNames().Where(IsComPort))
            {
                var client = new ModbusRtuClient(portName, WatchdogParameters.SlaveAddress);
                try
                {
                    client.ReadRegister(0);
                    return client;
                }
                catch (Exception ex)
                {
                    WatchdogParameters.WatchdogLogger.LogInfoException(ex, "No watchdog on " + portName);
                    client.Dispose();
                }
            }
            throw new IOException("No watchdog answers on the serial ports");
        }

        private static bool IsComPort(string portName)
        {
            int id;
            return portName.StartsWith(SerialPortParameters.ComString, StringComparison.OrdinalIgnoreCase)
                   && int.TryParse(portName.Substring(SerialPortParameters.ComString.Length), out id)
                   && id >= 1 && id <= SerialPortParameters.SerialPortMaxId;
        }
    }

    /// <summary>
    /// A Modbus RTU master on a serial port (SerialPortParameters): read holding register (function 3), write single
    /// register (6), write multiple registers (16); an answer with a wrong CRC or an exception code throws.
    /// </summary>
    internal sealed class ModbusRtuClient : IModbusReader, IModbusWriter, IDisposable
    {
        private readonly Stream _stream;
        private readonly SerialPort _port;
        private readonly byte _slave;
        private readonly object _syncRoot = new object();

        public ModbusRtuClient(string portName, byte slave)
        {
            _port = new SerialPort(portName, SerialPortParameters.BaudRate, SerialPortParameters.Parity, SerialPortParameters.DataBits, SerialPortParameters.StopBits)
            {
                ReadTimeout = SerialPortParameters.TimeoutMs,
                WriteTimeout = SerialPortParameters.TimeoutMs
            };
            _port.Open();
            _stream = _port.BaseStream;
            _slave = slave;
        }

        /// <summary>Over any stream (a serial line's).</summary>
        public ModbusRtuClient(Stream stream, byte slave)
        {
            _stream = stream;
            _slave = slave;
        }

        public ushort ReadRegister(ushort registerAddress)
        {
            var answer = Exchange(new byte[] { 3, Hi(registerAddress), Lo(registerAddress), 0, 1 }, 5);
            return (ushort)((answer[3] << 8) | answer[4]);
        }

        public void WriteToRegister(ushort registerAddress, ushort value)
        {
            Exchange(new byte[] { 6, Hi(registerAddress), Lo(registerAddress), Hi(value), Lo(value) }, 6);
        }

        public void WriteToRegisters(ushort registerAddress, ushort[] values)
        {
            var request = new byte[6 + values.Length * 2];
            request[0] = 16;
            request[1] = Hi(registerAddress);
            request[2] = Lo(registerAddress);
            request[3] = Hi((ushort)values.Length);
            request[4] = Lo((ushort)values.Length);
            request[5] = (byte)(values.Length * 2);
            for (var i = 0; i < values.Length; i++)
            {
                request[6 + i * 2] = Hi(values[i]);
                request[7 + i * 2] = Lo(values[i]);
            }
            Exchange(request, 6);
        }

        public void Dispose()
        {
            if (_port != null)
                _port.Dispose();
        }

        /// <summary>Sends the PDU to the slave and reads its answer (address, PDU of answerPduLength, CRC).</summary>
        private byte[] Exchange(byte[] pdu, int answerPduLength)
        {
            lock (_syncRoot)
            {
                var frame = new byte[pdu.Length + 3];
                frame[0] = _slave;
                Buffer.BlockCopy(pdu, 0, frame, 1, pdu.Length);
                var crc = ModbusHelper.Crc16(frame, frame.Length - 2);
                frame[frame.Length - 2] = Lo(crc);
                frame[frame.Length - 1] = Hi(crc);
                _stream.Write(frame, 0, frame.Length);

                var head = ReadExactly(3);
                if ((head[1] & 0x80) != 0)
                {
                    ReadExactly(2);
                    throw new IOException("Modbus exception " + head[2] + " for function " + (head[1] & 0x7F));
                }
                var answer = new byte[answerPduLength + 3];
                Buffer.BlockCopy(head, 0, answer, 0, 3);
                Buffer.BlockCopy(ReadExactly(answer.Length - 3), 0, answer, 3, answer.Length - 3);
                var expected = ModbusHelper.Crc16(answer, answer.Length - 2);
                if (answer[0] != _slave || answer[1] != pdu[0] || answer[answer.Length - 2] != Lo(expected) || answer[answer.Length - 1] != Hi(expected))
                    throw new IOException("Wrong Modbus answer");
                return answer;
            }
        }

        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            for (var read = 0; read < count;)
            {
                var n = _stream.Read(buffer, read, count - read);
                if (n <= 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static byte Hi(ushort value)
        {
            return (byte)(value >> 8);
        }

        private static byte Lo(ushort value)
        {
            return (byte)value;
        }
    }
}

namespace GalsaVel.Watchdog
{
    using DordeTec.Watchdog;

    /// <summary>
    /// Why the server last ended, kept in the programs' data folder (LastExitReason.txt) so that the next start can
    /// tell a session end from a crash or a hang: Initialize logs the reason the last run left (a run still marked
    /// "Running" ended without saying: a crash or a hang) and marks this run "Running"; WriteSessionEnding marks a
    /// system shutdown. With idle detection on, the UI thread is asked every 10 s to answer within 30 s: while it
    /// does, the watchdog is told all is well (it restarts the computer once it hears nothing); when it does not,
    /// the run is marked "Hung".
    /// </summary>
    internal static class LastExitReason
    {
        private const int CheckPeriodMs = 10000;
        private const int AnswerTimeoutMs = 30000;
        private static bool _isIdleDetectionEnabled;
        private static IWatchdogWriter _watchdogWriter;
        private static Timer _idleTimer;

        public static string FilePath
        {
            get { return Path.Combine(AppDataLocator.GetAppDataPath(), "LastExitReason.txt"); }
        }

        public static void EnableIdleDetection(bool enabled, IWatchdogWriter watchdogWriter)
        {
            _isIdleDetectionEnabled = enabled;
            _watchdogWriter = watchdogWriter;
        }

        /// <summary>The reason the last run left; null when none did.</summary>
        public static string Initialize()
        {
            var last = File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
            WatchdogParameters.WatchdogLogger.LogInfo("Last exit reason: " + (last ?? "none"));
            Write("Running");
            if (_isIdleDetectionEnabled && _idleTimer == null)
                _idleTimer = new Timer(state => CheckIdle(), null, CheckPeriodMs, CheckPeriodMs);
            return last;
        }

        public static void WriteSessionEnding()
        {
            Write("SessionEnding");
        }

        private static void CheckIdle()
        {
            var dispatcher = AppContainer.GetMainDispatcher();
            if (dispatcher == null)
                return;
            var answered = dispatcher.BeginInvoke(new Action(() => { })).Wait(TimeSpan.FromMilliseconds(AnswerTimeoutMs)) == System.Windows.Threading.DispatcherOperationStatus.Completed;
            try
            {
                if (answered)
                    _watchdogWriter?.WriteAboutOk();
                else
                    Write("Hung");
            }
            catch (Exception ex)
            {
                WatchdogParameters.WatchdogLogger.LogInfoException(ex, "Watchdog not written");
            }
        }

        private static void Write(string reason)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, reason);
            }
            catch (Exception ex)
            {
                WatchdogParameters.WatchdogLogger.LogInfoException(ex, "Exit reason not written");
            }
        }
    }
}
