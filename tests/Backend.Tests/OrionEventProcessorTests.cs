using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using OrionPlugin;
using Xunit;

namespace Backend.Tests
{
    // 002's Orion processor, registered by its plug-in through the server's plug-in host and attached to a
    // channel, polls the Orion Pro log table (the stand-in database stubs/OrionProSql on 127.0.0.1) and raises each new
    // row as the channel's OrionRecognizedEvent.
    public class OrionEventProcessorTests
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

        [Fact]
        public void ANewLogRowBecomesTheChannelsOrionEvent()
        {
            var processorId = new Guid("BBC8E094-EBDD-41D0-8646-2A43ED894A5B");
            Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
            using (var database = new OrionProSql.OrionLogDatabase())
            {
                var time = DateTime.Now.AddSeconds(-10);
                database.Insert(new Dictionary<string, object>
                {
                    ["Event"] = 28, ["Remark"] = "door 3", ["TimeVal"] = time, ["GUID"] = Guid.NewGuid(), ["ZoneIndex"] = 5,
                    ["IDComp"] = 2, ["Par1"] = 7, ["DoorIndex"] = 3, ["ReaderIndex"] = null
                });
                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings
                    {
                        channelSpecificSettings = new OrionSettings { Server = "127.0.0.1," + database.Port, DataBase = "Orion", User = "u", Password = "p" }
                    });
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    while (!(e?.RawEvent is OrionRecognizedEvent) && watch.ElapsedMilliseconds < 60000)
                        e = events.Dequeue(1000);
                    var raised = Assert.IsType<OrionRecognizedEvent>(e?.RawEvent);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    Assert.Equal(28, raised.ID);
                    Assert.Equal(5, raised.Zone);
                    Assert.Equal(3, raised.DoorIndex);
                    Assert.Equal(-1, raised.ReaderIndex);
                    Assert.Equal("door 3", raised.Comment);
                }
            }
        }
    }
}
