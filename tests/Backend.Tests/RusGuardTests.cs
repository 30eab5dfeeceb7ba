using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AcsNetworkServer;
using CalraTec;
using CommonTools.DataQueue;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Gardalor;
using MiteNo;
using Xunit;

namespace Backend.Tests
{
    // Issue 46: the access-control integration (024): its plug-in (MiteNoDefenition, loaded by PluginFactory) registers
    // its event processor, which a channel starts with the integration's general settings: its events monitor connects
    // to the server's network service (a stand-in on 127.0.0.1), reads the newest event and then hands on each event the
    // server logs after it; the channel's filter passes or drops it and the channel raises the integration's event. The
    // plug-in also hands the host its face provider factory for the external system.
    public class RusGuardTests
    {
        private sealed class Camera : ICameraServiceProvider
        {
            public event NewRawFrameEventHandler NewRawFrame { add { } remove { } }
            public void StartStream(ChannelStreamTypes t) { }
            public void StopStream(ChannelStreamTypes t) { }
            public void Release() { }
            public void SendSound(Gardalor.Frames.Sound.RawSoundFrame frame) { }
            public Gardalor.IpDevices.PTZ.IPtzController GetPtzController() { return null; }
            public Gardalor.IpDevices.IO.IDigitalOutputsController GetDigitalOutputsController() { return null; }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ChannelRaisesTheEventsTheServerLogsAfterItsProcessorStarted()
        {
            var processorId = new Guid("0605D2FD-CA0A-49B2-9B52-82A6A30FA1A0");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            Assert.Contains(typeof(RusGuardEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);
            Assert.IsType<MiteNo.FaceProviderFactory>(PluginFactory.GetDeviceRegistry().FaceProviderFactories[MiteNoDefenition.FaceSyncId]);
            using (var server = new NetworkServer(FreePort()))
            {
                server.Add(new LogMessage { LogMessageType = LogMsgType.Information, Message = "before" });
                var settings = new RusGuardGeneralSettings { ServerPath = server.Url, UserName = "Admin", Password = "" };
                var events = new DataQueue<CoreEvent>(100);
                try
                {
                    using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                    {
                        channel.AttachEventQueue(Guid.NewGuid(), events);
                        channel.StartEventsProcessing();
                        channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = settings, channelSpecificSettings = new RusGuardChannelSettings() });
                        var deadline = DateTime.UtcNow.AddSeconds(30);
                        while (server.EventPolls == 0 && DateTime.UtcNow < deadline)
                            Thread.Sleep(20);
                        Assert.Equal(1, server.SessionCount);

                        server.Add(new LogMessage { LogMessageType = LogMsgType.Alarm, Message = "door forced", DriverName = "Door 1" });
                        var raised = Assert.IsType<RusGuardEvent>(events.Dequeue(30000).RawEvent);
                        Assert.Contains("Alarm Door 1, door forced", raised.GetDescription(null).ToString());
                    }

                    var message = new LogMessage { LogMessageType = LogMsgType.Alarm, Message = "door forced", DriverName = "Door 1" };
                    var channelSettings = new RusGuardChannelSettings();
                    channelSettings.MsgTypeFilterSettings.AllowAllEvents = false;
                    channelSettings.MsgTypeFilterSettings.AllowedLogMsgTypes.Add((int)LogMsgType.Error);
                    Assert.False(new MultipurposeMessageFilter(channelSettings).VerifyMessage(message));
                }
                finally
                {
                    RusGuardClientSingleton.GetEventsMonitor(settings, null).Dispose();
                }
                Assert.Equal(0, server.SessionCount);
            }
        }
    }
}
