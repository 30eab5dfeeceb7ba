using System;
using System.Diagnostics;

namespace Gardalor.Wmi
{
    /// <summary>This machine's management interface: the samplers of its load.</summary>
    public class WmiAccessor
    {
        public SystemSampler CreateSystemSampler()
        {
            return new SystemSampler();
        }
    }

    /// <summary>One reading of the processor's load (percent) and of the physical memory (bytes).</summary>
    public class CpuRamSnapshot
    {
        public double Cpu { get; set; }

        public long TotalRamBytes { get; set; }

        public long AvailableRamBytes { get; set; }
    }

    /// <summary>
    /// Reads the whole machine's processor load (since the previous reading) and its physical memory.
    /// </summary>
    public class SystemSampler : IDisposable
    {
        private readonly PerformanceCounter _processor = new PerformanceCounter("Processor", "% Processor Time", "_Total", true);
        private readonly Microsoft.VisualBasic.Devices.ComputerInfo _computer = new Microsoft.VisualBasic.Devices.ComputerInfo();

        public SystemSampler()
        {
            _processor.NextValue();
        }

        public CpuRamSnapshot GetCpuRamSnapshot()
        {
            lock (_processor)
            {
                return new CpuRamSnapshot
                {
                    Cpu = Math.Max(0, Math.Min(100, _processor.NextValue())),
                    TotalRamBytes = (long)_computer.TotalPhysicalMemory,
                    AvailableRamBytes = (long)_computer.AvailablePhysicalMemory
                };
            }
        }

        public void Dispose()
        {
            _processor.Dispose();
        }
    }
}
