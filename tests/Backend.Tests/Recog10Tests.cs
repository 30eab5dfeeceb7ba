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
    }
}
