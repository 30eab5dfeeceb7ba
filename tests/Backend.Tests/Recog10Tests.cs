using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AutoVPRSPlugin;
using CommonTools.RegistryKey;
using Gardalor;
using Microsoft.Win32;
using PlateRecognition.Commands;
using PlateRecognition.Common;
using PlateRecognition.Settings;
using Xunit;

namespace Backend.Tests
{
    // Issue 43: the settings editor's database check (091's DataBaseSettingsVm, 070's CheckFirebirdConnection) sends
    // CheckRemoteDbConnCommand to the channel's analyst; 068's CarPlateAnalyst answers it by opening the catalogue on
    // the edited server as a dedicated setup opens it (068's CarCatalogStorage): true only when it opens.
    public class Recog10Tests : IDisposable
    {
        private static readonly Guid AnalystId = new Guid("5E779E1C-6AC9-4561-A004-1F4B11760B31");
        readonly string _dir = Path.Combine(Path.GetTempPath(), "recog10-" + Guid.NewGuid().ToString("N"));
        readonly string _key = RegistryPathHelper.AddKeyToRegistryId(@"Auto\", RegistryKeyLocation.Info, RegistryKeyLocationMode.Id);

        private sealed class AppInfo : IPluginAppInfo
        {
            public string AppPath { get; set; }
            public string CommonApplicationConfigPath { get; set; }
        }

        public void Dispose()
        {
            try { RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).DeleteSubKeyTree(_key, false); } catch (Exception) { }
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void AnalystAnswersTheDatabaseCheckForTheEditedServer()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.OfType<RecognitionPlugin>().Single();
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules", "recar2"));
            Directory.CreateDirectory(Path.Combine(_dir, "app", "Databases"));
            using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default).CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            plugin.Initialize(host);
            var analyst = host.CreateAnalyst(AnalystId);
            PlateRecognitionCommon.AppInfo = new AppInfo { AppPath = Path.Combine(_dir, "app"), CommonApplicationConfigPath = _dir };

            // A port no server listens on: the check answers false (not null, as for a command it does not take).
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = new GeneralSettings { IsDedicated = true, IpAddress = "127.0.0.1", Port = closedPort };
            var watch = Stopwatch.StartNew();
            Assert.Equal(false, analyst.ProcessCommand(new CheckRemoteDbConnCommand(settings)));
            Assert.True(watch.ElapsedMilliseconds < 30000);
            Assert.Null(analyst.ProcessCommand(settings));
        }
            // 091's parking zone row: over 85 % taken flags the zone, and the free places never go below zero.
        [Fact]
        public void ParkingZoneRowFlagsAFullZone()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Visualizing.Parking.ParkingZoneVm");
            var zone = new ParkingZoneSettings { ZoneId = Guid.NewGuid(), ZoneName = "gate", MaxCount = 20 };
            Func<long, object> row = count => Activator.CreateInstance(type, zone, count, true);
            Func<object, string, object> get = (vm, name) => type.GetProperty(name).GetValue(vm);
            Assert.Equal(false, get(row(17), "IsSpaceNotEnough"));
            Assert.Equal(true, get(row(18), "IsSpaceNotEnough"));
            Assert.Equal(2L, get(row(18), "FreePlaceCount"));
            Assert.Equal(0L, get(row(22), "FreePlaceCount"));
        }

        // The count dialog takes a whole number from 0 to the zone's places and a comment; a wrong entry keeps the last count.
        [Fact]
        public void ParkingCountDialogTakesOnlyACountWithinTheZone()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Visualizing.Parking.ParkingZoneCountChangeAcceptorVm");
            var vm = (GUISDK.GuiEngine.ViewModelWithOkCancelOptions)Activator.CreateInstance(type, "count", 5L, 50L);
            Action<string, object> set = (name, value) => type.GetProperty(name).SetValue(vm, value);
            set("NewAutoCountString", "50");
            Assert.False(vm.OkCommand.CanExecute(null));
            set("Comment", "recount");
            Assert.True(vm.OkCommand.CanExecute(null));
            set("NewAutoCountString", "51");
            Assert.False(vm.OkCommand.CanExecute(null));
            Assert.Equal(50L, type.GetProperty("NewAutoCount").GetValue(vm));
            set("NewAutoCountString", "-1");
            Assert.False(vm.OkCommand.CanExecute(null));
            set("NewAutoCountString", "0");
            vm.OkCommand.Execute(null);
            Assert.True(vm.IsOkPressed);
        }
    }
}
