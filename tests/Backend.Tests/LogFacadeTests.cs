using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Basic.Device.MultiChanneling;
using Basic.Exceptions;
using Basic.Protocols.RtspRtp.Rtsp;
using Basic.Queues;
using Gardalor;
using Gardalor.Frames.Sound;
using Gardalor.Frames.Video;
using Gardalor.IpDevices.Discovery;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    [Collection("LogFacade.LogManager")]
    public class LogFacadeTests
    {
        [Fact]
        public void RateLimitedLoggerWritesAKeyOncePerIntervalWithTheCountItHeldBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "basicc-log-" + Guid.NewGuid().ToString("N"));
            LogFacade.LogManager = new McLogMgr(folder, "Cameras");

            // One message a key in ten seconds (a new key counts as last written at tick 0, so the machine has been up longer).
            var logger = new RateLimitedLogger(10000, false);
            logger.ThrottledError("RtpSequenceFailure", "gap 1");
            logger.ThrottledError("RtpSequenceFailure", "gap 2");
            logger.ThrottledError("BadBodySize", "size 0");
            logger.ThrottledError("RtpSequenceFailure", "gap 3");
            logger.ThrottledError("RtpSequenceFailure", "gap 4", true);
            logger.ThrottledError("RtpSequenceFailure", "gap 5");
            // With the partial flag a key's first message waits a whole interval too.
            new RateLimitedLogger(10000, true).ThrottledError("Partial", "first");

            string log = File.ReadAllText(Path.Combine(folder, "Cameras.log"));
            Assert.Contains("RtpSequenceFailure\tgap 1 (0)", log);
            Assert.Contains("BadBodySize\tsize 0 (0)", log);
            Assert.Contains("RtpSequenceFailure\tgap 4 (2)", log);  // always written, with the two held back
            Assert.DoesNotContain("gap 2", log);
            Assert.DoesNotContain("gap 3", log);
            Assert.DoesNotContain("gap 5", log);
            Assert.DoesNotContain("Partial", log);
        }

        [Fact]
        public void LogFacadeWritesToTheHostLogAndSkipsShutdownExceptions()
        {
            string folder = Path.Combine(Path.GetTempPath(), "basic-log-" + Guid.NewGuid().ToString("N"));
            LogFacade.LogManager = new McLogMgr(folder, "Cameras");

            LogFacade.LogErrorMessage("Connection lost", "cam 1");
            LogFacade.LogExceptionMessage(new Exception("outer", new ThreadInterruptedException()), "stopping");
            LogFacade.LogExceptionMessage(new InvalidOperationException("bad state"), "while reading");

            string log = File.ReadAllText(Path.Combine(folder, "Cameras.log"));
            Assert.Contains("ERROR Connection lost   cam 1", log);
            Assert.DoesNotContain("stopping", log);
            Assert.Contains("while reading", log);
            Assert.Contains("bad state", log);
        }
    }
}
