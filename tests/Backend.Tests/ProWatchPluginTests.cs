using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using PosTerminalStandIn;
using ProWatchHubStandIn;
using Xunit;
using ZallerenServerStandIn;

namespace Backend.Tests
{
    // 104's ProWatch processor, registered by its plug-in through the server's plug-in host and attached to a channel,
    // subscribes to the access-control system's SignalR hub (the stand-in stubs/ProWatchHub on 127.0.0.1) and raises
    // the events and alarms of the channel's chosen logical devices as the channel's ProWatchEvent. The settings window
    // tests the connection through the view model it is made with (the plug-in loaded through the server's
    // PluginFactory first, as the window opens from a loaded plug-in); a refused sign-in is told as such.
    public class ProWatchPluginTests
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

        private static JObject PwEvent(string device, string text, bool alarm) => new JObject
        {
            ["EventID"] = Guid.NewGuid().ToString(), ["EventDesc"] = text, ["EventCode"] = 17, ["IsAlarm"] = alarm, ["HardwareType"] = 8,
            ["LogicalDevice"] = new JObject { ["LogDevID"] = device, ["Description"] = "door " + device }
        };

        private static object Field(RawEvent e, string name) => e.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(e);

        private static RawEvent Next(DataQueue<CoreEvent> events, int milliseconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                var e = events.Dequeue(100);
                if (e?.RawEvent?.GetType().Name == "ProWatchEvent")
                    return e.RawEvent;
            }
            return null;
        }

        [Fact]
        public void ChosenDevicesEventsAndAlarmsBecomeTheChannelsEvents()
        {
            var processorId = new Guid("4F4DB520-1BA3-486A-A996-E4FD78743367");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            var library = typeof(EventProcessor).Assembly;
            using (var hub = new ProWatchHub("operator"))
            {
                var general = Activator.CreateInstance(library.GetType("TelreVan.Settings.ProWatchGeneralSettings"));
                general.GetType().GetProperty("Ip").SetValue(general, "127.0.0.1");
                general.GetType().GetProperty("SignalRPort").SetValue(general, (ushort)hub.Port);
                general.GetType().GetProperty("UserName").SetValue(general, "operator");
                var channelSettings = Activator.CreateInstance(library.GetType("TelreVan.Settings.ProWatchChannelSettings"));
                channelSettings.GetType().GetProperty("FilteredLogicalDeviceIds").SetValue(channelSettings, new HashSet<string> { "D1" });
                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    Assert.True(hub.WaitForSubscriber(30000));
                    // Events raised before the processor's handlers are attached (after the subscribe) are not forwarded:
                    // the system raises again until the first one comes through; the other device's never does.
                    RawEvent first = null;
                    var watch = Stopwatch.StartNew();
                    while (first == null && watch.ElapsedMilliseconds < 30000)
                    {
                        hub.Raise(PwEvent("D2", "other door", false), false);
                        hub.Raise(PwEvent("D1", "door opened", false), false);
                        first = Next(events, 500);
                    }
                    Assert.Equal("door opened", Field(first, "eventDescription"));
                    Assert.Equal("door D1", Field(first, "deviceDescription"));
                    Assert.Equal(false, Field(first, "isAlarmEvent"));
                    hub.Raise(PwEvent("D1", "forced open", true), true);
                    var alarm = Next(events, 10000);
                    while (alarm != null && (string)Field(alarm, "eventDescription") == "door opened")
                        alarm = Next(events, 10000);
                    Assert.Equal("forced open", Field(alarm, "eventDescription"));
                    Assert.Equal(true, Field(alarm, "isAlarmEvent"));
                }
            }
        }

        // 104: settings other than the defaults are tested as the window opens: the logical devices over REST and the
        // hub's subscribe; a user the system does not know is told as a wrong user name by both.
        [Fact]
        public void ProWatchConnectionTestTellsAnUnknownUser()
        {
            PluginFactory.GetDeviceRegistry();
            using (var hub = new ProWatchHub("operator"))
            {
                foreach (var user in new[] { "operator", "guest" })
                {
                    var settings = new TelreVan.Settings.ProWatchGeneralSettings { Ip = "127.0.0.1", RestPort = (ushort)hub.Port, SignalRPort = (ushort)hub.Port, UserName = user };
                    var expected = user == "operator" ? TelreVan.Settings.GeneralSettings.ConnectionTestStatus.TestSuccessful
                        : TelreVan.Settings.GeneralSettings.ConnectionTestStatus.WrongUserName;
                    using (var viewModel = new ProWatchConnectionTestViewModel(settings))
                        ZallerenPluginTests.WaitFor(() => viewModel.RestConnectionTestStatus == expected && viewModel.SignalRConnectionTestStatus == expected);
                }
            }
        }
    }
}
