using System;
using System.Diagnostics;
using System.Threading;
using CalneTia;
using CalneTia.Settings;
using CalneTia.Settings.ChannelSettings;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.DecodingSystem;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using Stubs.BioStar;
using Xunit;

namespace Backend.Tests
{
    // The access-control integration (058, 069, 113) against the access-control server's stand-in on 127.0.0.1.
    public class CalneTiaTests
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

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 60000)
                Thread.Sleep(20);
        }

        private static BiostarGeneralSettings Settings(BioStarServer server, string password)
        {
            return new BiostarGeneralSettings { ServerPath = "127.0.0.1", HttpServerPort = server.Port, UserName = "admin", Password = password };
        }

        // The event processor the plug-in (058's BiostarPlugin, loaded by PluginFactory) registers, attached to a channel,
        // logs in, opens the event socket and starts the stream; an access event the server sends becomes the channel's
        // event (BiostarRawEvent, registered by 113's plug-in). Filtering on: an event of a device not in the list is
        // dropped, one of a listed door passes.
        [Fact]
        public void AccessEventsOfTheServerBecomeTheChannelsEvents()
        {
            var processorId = new Guid("0538DFDB-F056-48B0-8F73-884E9165CB13");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            Assert.Contains(typeof(BiostarRawEvent), PluginFactory.GetDeviceRegistry().ExternalEventTypes);

            using (var server = new BioStarServer("admin", "secret"))
            {
                var events = new DataQueue<CoreEvent>(100);
                var channelSettings = new BiostarChannelSettings();
                channelSettings.EventReceivingSettings.IsObjectFilteringEnabled = true;
                channelSettings.EventReceivingSettings.DoorMonitoringList.Add(new BiostarMonitoringObject { Id = "7", Name = "Gate" });
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = Settings(server, "secret"), channelSpecificSettings = channelSettings });
                    WaitFor(() => server.ListeningSockets == 1);

                    server.Publish(JObject.Parse("{'id':'1','index':'1','event_type_id':{'code':'4865'},'device_id':{'id':'3','name':'Reader'}}"));
                    server.Publish(JObject.Parse("{'id':'2','index':'2','event_type_id':{'code':'20992','description':'open'},'device_id':{'id':'3','name':'Reader'},"
                        + "'door_id_list':[{'id':'7','name':'Gate'}],'user_id':{'user_id':'12','name':'Ann'},'user_group_id':{'id':'1','name':'Staff'}}"));

                    var raised = (BiostarRawEvent)events.Dequeue(60000).RawEvent;
                    Assert.Equal("2", raised.Index);
                    Assert.Equal(20992, raised.EventTypeCode);
                    Assert.Equal("Gate", raised.DoorName);
                    Assert.Equal("Ann", raised.UserName);
                    Assert.Equal("Staff", raised.UserGroupName);
                }
                WaitFor(() => server.ListeningSockets == 0);
                Assert.Equal(0, server.ListeningSockets);
            }
        }

        // The configurator's connection test (069) logs in and reads the server's devices, doors and groups, which the
        // channel settings' tree is built from; a wrong password is told as unauthorized.
        [Fact]
        public void ConnectionTestReadsTheServersObjects()
        {
            using (var server = new BioStarServer("admin", "secret"))
            {
                server.Devices.Add(JObject.Parse("{'id':'3','name':'Reader','device_group_id':{'id':'1'}}"));
                server.DeviceGroups.Add(JObject.Parse("{'id':'1','name':'All devices','depth':'0','parent_id':{'id':'0'}}"));
                server.Doors.Add(JObject.Parse("{'id':'7','name':'Gate','door_group_id':{'id':'5'}}"));
                server.DoorGroups.Add(JObject.Parse("{'id':'5','name':'All doors','depth':'0','parent_id':{'id':'0'}}"));

                var viewModel = new ConnectionTestViewModel(Settings(server, "secret"));
                CalneTia.Common.EventCollections objects = null;
                viewModel.TestResultReceived += o => objects = o;
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => !viewModel.IsCheckingConnection && objects != null);
                Assert.Equal(CalneTia.Settings.GeneralSettings.ConnectionTestStatus.TestSuccessful, viewModel.ConnectionTestStatus);
                Assert.Equal("Reader", Assert.Single(objects.PrimaryItems).Name);
                Assert.Equal("1", objects.PrimaryItems[0].ParentId);
                Assert.Equal("Gate", Assert.Single(objects.SecondaryItems).Name);
                Assert.Equal("5", objects.SecondaryItems[0].ParentId);
                Assert.Equal("All doors", Assert.Single(objects.SecondaryLogs).Name);

                viewModel.ConnectionSettingsVm.Password = "wrong";
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => viewModel.ConnectionTestStatus == CalneTia.Settings.GeneralSettings.ConnectionTestStatus.HttpUnauthorized);
                Assert.Equal(CalneTia.Settings.GeneralSettings.ConnectionTestStatus.HttpUnauthorized, viewModel.ConnectionTestStatus);
            }
        }

        // A message of the event socket that is no JSON object is no event; the receive loop goes on with the next.
        [Fact]
        public void AMessageThatIsNoJsonObjectIsNoEvent()
        {
            Assert.False(CalneTia.Common.EventParser.TryParseEvent("Connection closing", out _));
            Assert.False(CalneTia.Common.EventParser.TryParseEvent("[1, 2]", out _));
            Assert.True(CalneTia.Common.EventParser.TryParseEvent("{'Event':{'id':'1'}}", out var eventMsg));
            Assert.IsType<AccessEvent>(eventMsg);
        }

        // A socket whose receive was cancelled (aborted) is still disposed and tells so, which logs its session out.
        [Fact]
        public void ASocketAbortedByACancelledReceiveIsStillDisposed()
        {
            using (var server = new BioStarServer("admin", "secret"))
            {
                var socket = WebSocketClient.ConnectAsync("127.0.0.1:" + server.Port, false, CancellationToken.None, "127.0.0.1").Result;
                var disposed = false;
                socket.Disposed += (sender, e) => disposed = true;
                using (var cancellation = new CancellationTokenSource())
                {
                    var receive = socket.ReceiveTextAsync(cancellation.Token);
                    cancellation.Cancel();
                    Assert.ThrowsAny<Exception>(() => receive.Wait());
                }
                socket.Dispose();
                Assert.True(disposed);
            }
        }
    }
}
