using System;
using System.Diagnostics;
using System.Threading;
using CommonTools.DataQueue;
using Gardalor;
using Gardalor.Events;
using Gardalor.RealTimeFrameProviding;
using Newtonsoft.Json.Linq;
using PosTerminalStandIn;
using ProWatchHubStandIn;
using RayPlugin;
using Xunit;
using ZallerenServerStandIn;

namespace Backend.Tests
{
    // 076's Ray processor, registered by its plug-in through the server's plug-in host and attached to a channel, polls
    // the Ray database (main.targets, a MariaDB server the test starts on 127.0.0.1) and raises each new plate that its
    // car catalogue holds as the channel's RayEvent. The settings window's check opens the database through the view
    // model the window is made with (the plug-in loaded through the server's PluginFactory first, as the window opens
    // from a loaded plug-in); a refused sign-in is told as such.
    public class RayPluginTests
    {
        [Fact]
        public void ANewPlateOfTheCatalogueBecomesTheChannelsRayEvent()
        {
            using (var db = new MariaDbServer())
            {
                db.Sql("create database main; create user 'r'@'%' identified by 'p'; grant select on main.* to 'r'@'%'; " +
                    "create table main.targets (id bigint primary key, timestamp datetime, liplate_data varchar(50)); " +
                    "insert into main.targets values (7, now(), '77|a123bc'), (6, now(), '99|x999xx');");
                var processorId = new Guid("F39F1719-6414-45E1-B034-986A5E690C7B");
                Assert.True(PluginFactory.GetDeviceRegistry().EventProcessorTypes.ContainsKey(processorId));
                var connection = new ConnectionSettings { ServerIp = "127.0.0.1", Port = db.Port, UserName = "r", UserPassword = "p" };
                var catalog = new CatalogSettings();
                catalog.Cars.Add(new Car { SourcePlateString = "77 A123BC", CarBrand = "Lada", OwnerLastName = "Ivanov" });
                var events = new DataQueue<CoreEvent>(100);
                using (var channel = new RealTimeCameraChannel(true) { ChannelId = Guid.NewGuid(), CameraService = new GyrfalconPluginTests.Camera() })
                {
                    channel.AttachEventQueue(Guid.NewGuid(), events);
                    channel.StartEventsProcessing();
                    channel.AttachEventProcessor(processorId, new PluginSettings { generalSettings = new RaySettings(connection, catalog) });
                    CoreEvent e = null;
                    var watch = Stopwatch.StartNew();
                    while (!(e?.RawEvent is RayEvent) && watch.ElapsedMilliseconds < 60000)
                        e = events.Dequeue(1000);
                    Assert.IsType<RayEvent>(e?.RawEvent);
                    Assert.Equal(channel.ChannelId, e.ChannelId);
                    var text = e.RawEvent.GetDescription(null).ToString();
                    Assert.Contains("77|a123bc", text);
                    Assert.Contains("Lada", text);
                    // The plate the catalogue lacks raises nothing.
                    e = events.Dequeue(2000);
                    Assert.False(e?.RawEvent is RayEvent);
                }
            }
        }

        // 076: the settings window's check opens the Ray database; a wrong password is told as a failed sign-in.
        [Fact]
        public void RayConnectionCheckOpensTheDatabase()
        {
            PluginFactory.GetDeviceRegistry();
            using (var db = new MariaDbServer())
            {
                db.Sql("create database main; create user 'r'@'%' identified by 'p'; grant select on main.* to 'r'@'%';");
                foreach (var password in new[] { "p", "wrong" })
                {
                    var viewModel = new RayPlugin.SettingsWindowViewModel(new RayPlugin.ConnectionSettings { ServerIp = "127.0.0.1", Port = db.Port, UserName = "r", UserPassword = password });
                    viewModel.CheckConnectionCommand.Execute(null);
                    var expected = password == "p" ? RayPlugin.ConnectionStatus.Success : RayPlugin.ConnectionStatus.AuthenticationFailed;
                    ZallerenPluginTests.WaitFor(() => viewModel.ConnectionStatus == expected);
                }
            }
        }
    }
}
