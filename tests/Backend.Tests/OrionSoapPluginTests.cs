using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using Xunit;

namespace Backend.Tests
{
    // Issue 44: 044's Orion plug-in (over Orion Pro's SOAP service; the stand-in stubs/OrionProSoap on 127.0.0.1),
    // registered through the server's plug-in host: its processor, attached to a channel, logs in, loads the sections,
    // device items and event types, polls the events and raises those of the channel's chosen readers as OrionEvent.
    public class OrionSoapPluginTests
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

        private static object Make(string type, params object[] args)
        {
            return Activator.CreateInstance(typeof(PluginFactory).Assembly.GetType(type, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }

        private static object Get(object o, string property) => o.GetType().GetProperty(property).GetValue(o);

        [Fact]
        public void AnEventOfAChosenReaderBecomesTheChannelsOrionEvent()
        {
            var processorId = new Guid("B8DB5BC2-3D5F-4C4E-8774-0F09238290D8");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            using (var orion = new OrionProSoap.OrionProService())
            {
                orion.AddUser("operator", "secret");
                orion.AddSection(1, "Hall");
                orion.AddDeviceItem(7, "Reader 7", "READER");
                orion.AddDeviceItem(8, "Reader 8", "READER");
                orion.AddEventType(28, "Access granted", false);

                var general = Make("OrionPlugin.Settings.OrionGeneralSettings");
                general.GetType().GetProperty("Address").SetValue(general, orion.Address);
                general.GetType().GetProperty("Login").SetValue(general, "operator");
                general.GetType().GetProperty("Password").SetValue(general, "secret");
                var channelSettings = Make("OrionPlugin.Settings.OrionChannelSettings", new List<int> { 7 }, new List<int>(), new List<int>(), false);

                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = general, channelSpecificSettings = channelSettings });
                    // The processor starts its poller after its login and loads, looking back five seconds from then: the
                    // reader events are raised again, with new ids, each second until one comes through.
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    for (var id = 1; e?.RawEvent?.GetType().FullName != "OrionPlugin.OrionEvent" && watch.ElapsedMilliseconds < 60000; id += 2)
                    {
                        var time = DateTime.Now;
                        orion.AddEvent(new OrionProSoap.OrionProService.Event { EventId = id.ToString(), EventTypeId = 28, EventDate = time, ItemId = 8, ItemType = "READER", SectionId = 1, LastName = "Petrov" });
                        orion.AddEvent(new OrionProSoap.OrionProService.Event { EventId = (id + 1).ToString(), EventTypeId = 28, EventDate = time.AddMilliseconds(10), ItemId = 7, ItemType = "READER", SectionId = 1, LastName = "Ivanov" });
                        e = events.Dequeue(1000);
                    }
                    Assert.Equal("OrionPlugin.OrionEvent", e?.RawEvent?.GetType().FullName);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    Assert.Equal("Ivanov", Get(e.RawEvent, "PersonLastName"));
                    Assert.Equal(7, Get(e.RawEvent, "DeviceItemId"));
                    Assert.Equal(28, Get(e.RawEvent, "EventCode"));
                }
            }
        }
    }
}
