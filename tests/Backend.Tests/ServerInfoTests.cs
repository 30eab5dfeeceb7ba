using System;
using System.IO;
using Gardalor.Archiving;
using Gardalor.Config;
using Xunit;

namespace Backend.Tests
{
    public class ServerInfoTests
    {
        // The machine and process figures the info filler takes from the platform services: the machine's memory and
        // the server process's load.
        [Fact]
        public void PlatformServicesGiveMemoryAndProcessLoad()
        {
            var memory = new DaemonConnectionInfo().GetPerformanceCounterProvider().GetMemoryInfoProvider();
            Assert.True(memory.GetMemoryStatus().TotalPhiysicalMemory > 0);
            var load = PerformanceInfoConverter.GetPerformServerInfo(memory);
            Assert.True(load.ThreadsCount > 0 && load.BrirarelRam > 0);
        }
    }
}
