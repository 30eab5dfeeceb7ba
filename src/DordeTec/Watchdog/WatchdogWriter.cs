/*
 * Turns watchdog events and system metrics into Modbus register writes: status codes go to
 * register 0, the restart timer to 2, CPU, memory and temperature to 11, 12 and 13, the value
 * 65535 to 14, and the UTC time as a ushort block starting at 17. The writer is created once in
 * the constructor. If creation throws, the error is logged and each method skips its device write
 * through the null-conditional call, while its log line still runs.
 */
using System;

namespace DordeTec.Watchdog
{
    internal class WatchdogWriter : IWatchdogWriter
    {
        /// <summary>
        /// Null when creation failed; every write uses ?. so calls become no-ops instead of
        /// throwing.
        /// </summary>
        private readonly IModbusWriter _modbusWriter;

        public WatchdogWriter()
        {
            try
            {
                // блок try-catch нужен чтобы не отпугивать клиентов сообщениями об ошибке после установки на компьютер без сторожа
                _modbusWriter = ModbusFabrique.CreateModbusWriter();
            }
            catch (Exception ex)
            {
                WatchdogParameters.WatchdogLogger.LogInfoException(ex, "Cant create IModbusWriter");
            }
        }

        public void WriteToRestartTimer(int value)
        {
            // The cast keeps only the low 16 bits, e.g. 70000 becomes 4464 and -1 becomes 65535.
            _modbusWriter?.WriteToRegister(2, (ushort)value);
        }

        public void WriteAboutShutdown()
        {
            // Status codes written to register 0 by these methods are 2 shutdown, 3 reboot, 5 ok
            // and 6 archive error.
            _modbusWriter?.WriteToRegister(0, 2);
            WatchdogParameters.WatchdogLogger.LogInfo("Wrote about shutdown");
        }

        public void WriteAboutReboot()
        {
            _modbusWriter?.WriteToRegister(0, 3);
            WatchdogParameters.WatchdogLogger.LogInfo("Wrote about reboot");
        }

        public void WriteAboutOk()  
        {
            // Unlike the other status writes, this one logs nothing.
            _modbusWriter?.WriteToRegister(0, 5);
        }

        public void WriteAboutArchiveWritingError()
        {
            _modbusWriter?.WriteToRegister(0, 6);
            WatchdogParameters.WatchdogLogger.LogInfo("Wrote about archive error");
        }

        public void WriteProcessorUsage(int cpuUsageInPercents)
        {
            _modbusWriter?.WriteToRegister(11, (ushort) cpuUsageInPercents);
            WatchdogParameters.WatchdogLogger.LogInfo(string.Format("Wrote processor usage {0}", cpuUsageInPercents));
        }

        public void WriteMemoryUsage(int memoryUsageInPercents)
        {
            _modbusWriter?.WriteToRegister(12, (ushort)memoryUsageInPercents);
            WatchdogParameters.WatchdogLogger.LogInfo(string.Format("Wrote memory usage {0}", memoryUsageInPercents));
        }

        public void WriteProcessorTemperature(int processorTemperature)
        {
            _modbusWriter?.WriteToRegister(13, (ushort)processorTemperature);
            WatchdogParameters.WatchdogLogger.LogInfo(string.Format("Wrote temperature {0}", processorTemperature));
        }

        public void WriteCurrentSystemTime(DateTime currentTimeUtc)
        {
            // The conversion runs even without a writer; the array fills as many registers from 17
            // as it has elements.
            ushort[] utc = ModbusHelper.DateTimeToUshorts(currentTimeUtc);
            _modbusWriter?.WriteToRegisters(17, utc);
            WatchdogParameters.WatchdogLogger.LogInfo(string.Format("Wrote current time utc {0}", currentTimeUtc));
        }

        public void WriteToGrantAllRegister()
        {
            // 65535 sets all 16 bits of register 14.
            _modbusWriter?.WriteToRegister(14, 65535);
            WatchdogParameters.WatchdogLogger.LogInfo("wrote to register 14 value=65535");
        }
    }
}
