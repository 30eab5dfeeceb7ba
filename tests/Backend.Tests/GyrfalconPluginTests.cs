using System;
using System.Diagnostics;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.IpDevices;
using Gardalor.RealTimeFrameProviding;
using GyrfalconPlugin;
using Xunit;

namespace Backend.Tests
{
    // 015's Gyrfalcon processor, registered by its plug-in through the server's plug-in host and attached to a
    // channel, polls the Gyrfalcon picture database (arena.Pictures, a MariaDB server the test starts on 127.0.0.1) and
    // raises each new plate that its car catalogue holds as the channel's GyrfalconEvent.
    public class GyrfalconPluginTests
    {
        internal sealed class Camera : ICameraServiceProvider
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
        public void ANewPlateOfTheCatalogueBecomesTheChannelsGyrfalconEvent()
        {
            using (var db = new MariaDbServer())
            {
                var time = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 3600;
                db.Sql("create database arena; create user 'g'@'%' identified by 'p'; grant select on arena.* to 'g'@'%'; " +
                    "create table arena.Pictures (id bigint primary key, photo_path varchar(200), time int, ad_info varchar(200), num_txt varchar(50)); " +
                    $"insert into arena.Pictures values (7, '/p/7.jpg', {time}, 'lane 2', 'a123bc|77'), (6, '/p/6.jpg', {time}, 'lane 1', 'x999xx|99');");

                var processorId = new Guid("0C67EB0B-0300-4D19-A52D-D136B0F12034");
                Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
                var connection = new ConnectionSettings { ServerIp = "127.0.0.1", Port = db.Port, UserName = "g", UserPassword = "p" };
                var catalog = new CatalogSettings();
                catalog.Cars.Add(new Car { SourcePlateString = "A123BC 77", CarBrand = "Lada", OwnerLastName = "Ivanov" });
                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = new GyrfalconSettings(connection, catalog) });
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    while (!(e?.RawEvent is GyrfalconEvent) && watch.ElapsedMilliseconds < 60000)
                        e = events.Dequeue(1000);
                    Assert.IsType<GyrfalconEvent>(e?.RawEvent);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    var text = e.RawEvent.GetDescription(null).ToString();
                    Assert.Contains("a123bc|77", text);
                    Assert.Contains("Lada", text);
                    Assert.Contains("lane 2", text);
                    // The plate the catalogue lacks raises nothing.
                    e = events.Dequeue(2000);
                    Assert.False(e?.RawEvent is GyrfalconEvent);
                }
            }
        }
    }
}
