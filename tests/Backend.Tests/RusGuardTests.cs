using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AcsNetworkServer;
using CalraTec;
using Gardalor;
using MiteNo;
using Xunit;

namespace Backend.Tests
{
    // Issue 46: the access-control integration (024): its events monitor, started for the integration's general
    // settings, connects to the server's network service (a stand-in on 127.0.0.1), reads the newest event and then
    // hands on each event the server logs after it; the channel's filter passes or drops it and the integration's
    // event describes it.
    public class RusGuardTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void EventsMonitorHandsOnTheEventsLoggedAfterItStarted()
        {
            var received = new BlockingCollection<LogMessage>();
            using (var server = new NetworkServer(FreePort()))
            {
                server.Add(new LogMessage { LogMessageType = LogMsgType.Information, Message = "before" });
                var logs = Path.Combine(Path.GetTempPath(), "rusguard-" + Guid.NewGuid().ToString("N"));
                var logger = new McLogMgr(logs, "RusGuard").GetLogger("RusGuard");
                var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
                var monitor = RusGuardClientSingleton.GetEventsMonitor(settings, logger);
                try
                {
                    monitor.NewMessage += (s, e) => received.Add(e.Message);
                    var deadline = DateTime.UtcNow.AddSeconds(30);
                    while (server.EventPolls == 0 && DateTime.UtcNow < deadline)
                        Thread.Sleep(20);
                    Assert.Equal(1, server.SessionCount);

                    server.Add(new LogMessage { LogMessageType = LogMsgType.Alarm, Message = "door forced", DriverName = "Door 1" });
                    LogMessage message;
                    Assert.True(received.TryTake(out message, 30000));
                    Assert.Equal(2, message.Id);
                    Assert.Equal("door forced", message.Message);

                    var channel = new RusGuardChannelSettings();
                    Assert.True(new MultipurposeMessageFilter(channel).VerifyMessage(message));
                    channel.MsgTypeFilterSettings.AllowAllEvents = false;
                    channel.MsgTypeFilterSettings.AllowedLogMsgTypes.Add((int)LogMsgType.Error);
                    Assert.False(new MultipurposeMessageFilter(channel).VerifyMessage(message));
                    Assert.Contains("Alarm Door 1, door forced", new RusGuardEvent(message).GetDescription(null).ToString());
                }
                finally
                {
                    monitor.Dispose();
                }
                Assert.Equal(0, server.SessionCount);
            }
        }
    }
}
