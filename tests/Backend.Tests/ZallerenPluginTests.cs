using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using PosTerminalStandIn;
using ProWatchHubStandIn;
using Xunit;
using ZallerenServerStandIn;

namespace Backend.Tests
{
    // The Zalleren access-control integration (029), against the stand-in access-control server stubs/ZallerenServer on
    // 127.0.0.1. Its processor, registered by its plug-in through the server's plug-in host and attached to a channel,
    // takes a token from the server's REST API, subscribes to its SignalR hub and raises the live events of the
    // channel's chosen doors as the channel's ZallerenEvent; its open-door action opens a named door. Its settings
    // window tests the connection through the view model the window is made with; a refused sign-in is told as such.
    // The plug-in is loaded through the server's PluginFactory first, as the window opens from a loaded plug-in.
    public class ZallerenPluginTests
    {
        private static JObject LiveEvent(int eventType, int device, string user) => new JObject
        {
            ["eventTime"] = "2026-12-15T01:00:00", ["eventType"] = eventType, ["eventSubType"] = 0, ["tokenType"] = "card",
            ["tokenNumber"] = 1234, ["userId"] = 7, ["userName"] = user, ["deviceId"] = device, ["areaName"] = "hall", ["details"] = ""
        };

        private static object Field(RawEvent e, string name) => e.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(e);

        private static RawEvent Next(DataQueue<CoreEvent> events, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                var e = events.Dequeue(100);
                if (e?.RawEvent?.GetType().Name == "ZallerenEvent")
                    return e.RawEvent;
            }
            return null;
        }

        [Fact]
        public void ChosenDoorsLiveEventsBecomeTheChannelsEvents()
        {
            var processorId = new Guid("FBB6E858-4BA3-4E94-9F09-A462954B7B4E");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            var library = typeof(EventProcessor).Assembly;
            using (var server = new ZallerenServer("engineer", "secret"))
            {
                var general = Activator.CreateInstance(library.GetType("VelvoVik.Settings.ZallerenGeneralSettings"), true);
                general.GetType().GetProperty("ServerPath").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("RestServerPort").SetValue(general, server.Port);
                general.GetType().GetProperty("SignalRServerPort").SetValue(general, server.Port);
                general.GetType().GetProperty("UserName").SetValue(general, "engineer");
                general.GetType().GetProperty("Password").SetValue(general, "secret");
                var channelSettings = Activator.CreateInstance(library.GetType("VelvoVik.Settings.ZallerenChannelSettings"), true);
                channelSettings.GetType().GetProperty("DoorIdList").SetValue(channelSettings, new List<int> { 5 });
                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new GyrfalconPluginTests.Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    Assert.True(server.WaitForSubscriber(30000));
                    // Events sent before the processor's handler is attached (after the subscribe) are not raised: the
                    // server sends again until the first comes through. Another door's event, and an event type the
                    // door filter does not pass, never do.
                    RawEvent first = null;
                    var watch = Stopwatch.StartNew();
                    while (first == null && watch.ElapsedMilliseconds < 30000)
                    {
                        server.Raise(LiveEvent(46, 6, "other door"));
                        server.Raise(LiveEvent(99, 5, "other type"));
                        server.Raise(LiveEvent(46, 5, "Ivanov"));
                        first = Next(events, 500);
                    }
                    Assert.Equal("Ivanov", Field(first, "UserName"));
                    Assert.Equal(5, Field(first, "DeviceId"));
                    Assert.Equal(46, Field(first, "EventType"));
                    for (var more = Next(events, 1000); more != null; more = Next(events, 1000))
                        Assert.Equal("Ivanov", Field(more, "UserName"));
                }
            }
        }

        // The plug-in's open-door action (run by the server on a scenario's event) finds the door by its name in the
        // system's door tree, a group's door too, and sends the open command for its id.
        [Fact]
        public void OpenDoorActionOpensTheNamedDoorOfAGroup()
        {
            using (var server = new ZallerenServer("engineer", "secret"))
            {
                server.RootDoors.Add(new JObject { ["id"] = 1, ["name"] = "Main entrance" });
                server.DoorGroups.Add(new JObject { ["id"] = 20, ["name"] = "Garage" });
                server.GroupDoors[20] = new List<JObject> { new JObject { ["id"] = 21, ["name"] = "Garage gate" } };
                var type = PluginFactory.GetDeviceRegistry().ExternalActionTypes[new Guid("00A8CCDC-504F-49EF-9A4D-74D8342D46B2")];
                var action = (VelvoVik.Settings.ExternalActionSettings.ZallerenOpenDoorExternalAction)Activator.CreateInstance(type);
                var settings = action.ZallerenOpenDoorSettings;
                settings.ServerPath = "127.0.0.1";
                settings.RestServerPort = server.Port;
                settings.UserName = "engineer";
                settings.Password = "secret";
                settings.DoorName = "gate";
                action.Run(null);
                Assert.True(server.OpenedDoors.TryTake(out var door, 30000));
                Assert.Equal(21, door);
            }
        }

        internal static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 30000)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        private static ZallerenConnectionTestViewModel Zalleren(ZallerenServer server, string password)
        {
            var settings = (VelvoVik.Settings.ZallerenGeneralSettings)Activator.CreateInstance(typeof(VelvoVik.Settings.ZallerenGeneralSettings), true);
            settings.ServerPath = "127.0.0.1";
            settings.RestServerPort = server.Port;
            settings.SignalRServerPort = server.Port;
            settings.UserName = "engineer";
            settings.Password = password;
            return new ZallerenConnectionTestViewModel(settings);
        }

        // 029: the REST test reads the door tree with a token, the SignalR test connects to the hub; both pass, or both
        // are told unauthorized on a wrong password.
        [Fact]
        public void ZallerenConnectionTestReadsTheDoorTreeAndConnectsToTheHub()
        {
            PluginFactory.GetDeviceRegistry();
            using (var server = new ZallerenServer("engineer", "secret"))
            {
                server.RootDoors.Add(new JObject { ["id"] = 1, ["name"] = "Main entrance" });
                var viewModel = Zalleren(server, "secret");
                TokenContainer tree = null;
                bool? completed = null;
                viewModel.RestResponseReceived += t => tree = t;
                viewModel.ConnectionTestsCompleted += ok => completed = ok;
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => completed != null);
                Assert.True(completed);
                Assert.Equal("Main entrance", Assert.Single(tree.Session.RootDoors).Name);

                viewModel = Zalleren(server, "wrong");
                completed = null;
                viewModel.ConnectionTestsCompleted += ok => completed = ok;
                viewModel.TestConnectionCommand.Execute(null);
                WaitFor(() => completed != null);
                Assert.False(completed);
                Assert.Equal(VelvoVik.Settings.GeneralSettings.ConnectionTestStatus.Unauthorized, viewModel.RestConnectionTestStatus);
                Assert.Equal(VelvoVik.Settings.GeneralSettings.ConnectionTestStatus.Unauthorized, viewModel.SignalRConnectionTestStatus);
            }
        }
    }
}
