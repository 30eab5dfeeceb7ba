using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AutoVPRSPlugin;
using CommonTools.RegistryKey;
using Gardalor;
using Gardalor.Analysis.VideoAnalysts;
using Microsoft.Win32;
using PlateRecognition.Common;
using PlateRecognition.Common.Settings.Vit.Feature;
using PlateRecognition.Settings;
using PlateRecognition.Settings.Vit.Settings;
using Xunit;

namespace Backend.Tests
{
    // Issue 43 (part plates17): the Vit client's settings window (091's VitSettingsWindow with VitSettingsVm, which the
    // built VitClient opens; WPF: followed through the code) asks the server's Calvara analyst for its settings, the
    // countries the engine's licence allows, whether a key is loaded and whether the SDK is installed; the client gives
    // its parking zones to the host as its general zones.
    public class Plates17Tests : IDisposable
    {
        private static readonly Guid CalvaraAnalystId = new Guid("b102c212-4e53-3ba0-83a3-e761274bcba9");
        private const string SdkKey = @"SOFTWARE\Brirarel\BrirarelAuto\";
        readonly string _dir = Path.Combine(Path.GetTempPath(), "plates17-" + Guid.NewGuid().ToString("N"));
        readonly string _key = RegistryPathHelper.AddKeyToRegistryId(@"Auto\", RegistryKeyLocation.Info, RegistryKeyLocationMode.Id);

        private sealed class Log : IMcLogger
        {
            public string Name { get { return "AutoVPRS"; } }
            public void LogInfo(string info) { }
            public void LogError(string info) { }
            public void LogException(Exception e, string info) { }
            public void LogDebug(string info) { }
            public void LogDebugException(Exception ex, string info) { }
            public void LogInfoException(Exception ex, string info) { }
        }

        // The SDK's paths are read once (logged): read again with a logger, the one before kept.
        private static void ReadSdkPaths()
        {
            var logger = PlateRecognitionCommon.Logger;
            PlateRecognitionCommon.Logger = logger ?? new Log();
            try { typeof(SpecialPaths).TypeInitializer.Invoke(null, null); }
            finally { PlateRecognitionCommon.Logger = logger; }
        }

        public void Dispose()
        {
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            try { machine.DeleteSubKeyTree(_key, false); } catch (Exception) { }
            try { machine.DeleteSubKeyTree(SdkKey, false); } catch (Exception) { }
            ReadSdkPaths();
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            try { Directory.Delete(_dir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        [Fact]
        public void CalvaraAnalystTellsTheSettingsWindowNoKeyAndNoLicensedCountry()
        {
            var host = PluginFactory.GetDeviceRegistry();
            var plugin = host.Plugins.Single(p => p.GetType().Name == "AutoVprsPlugin");
            // The engine and the SDK installed (as Plates7Tests), with one country's templates folder.
            Directory.CreateDirectory(Path.Combine(_dir, "engine", "modules"));
            var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            using (var key = machine.CreateSubKey(_key))
                key.SetValue("Path", Path.Combine(_dir, "engine"));
            using (var key = machine.CreateSubKey(SdkKey))
                key.SetValue("Path", Path.Combine(_dir, "sdk"));
            ReadSdkPaths();
            Directory.CreateDirectory(SpecialPaths.AaotbFolderPath);
            Directory.CreateDirectory(SpecialPaths.EoawtFolderPath);
            Directory.CreateDirectory(Path.Combine(SpecialPaths.TypesForDocsFolderPath, "(7) Russia"));
            Directory.CreateDirectory(Path.GetDirectoryName(SpecialPaths.SdkVersionFilePath));
            File.WriteAllText(SpecialPaths.SdkVersionFilePath, SpecialPaths.RequiredSdkVersion);
            typeof(EngineLibraryPaths).GetField("_isModuleExist", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            var logger = PlateRecognitionCommon.Logger;
            var appInfo = PlateRecognitionCommon.AppInfo;
            try
            {
                plugin.Initialize(host);
                var analyst = host.CreateAnalyst(CalvaraAnalystId);
                try
                {
                    var answer = Assert.IsType<SettingsTranslationOutput>(analyst.GetAdditionalInfo());
                    Assert.True(answer.IsInstalledSdk);
                    Assert.False(answer.IsLoadedKey);
                    Assert.Empty(answer.Settings.AllAllowedCountries ?? new List<VitCountry>());

                    // Another SDK version than the plug-in's: the window is told the SDK is not installed.
                    File.WriteAllText(SpecialPaths.SdkVersionFilePath, "0.0");
                    Assert.False(((SettingsTranslationOutput)analyst.GetAdditionalInfo()).IsInstalledSdk);
                }
                finally
                {
                    analyst.Dispose();
                }
            }
            finally
            {
                PlateRecognitionCommon.Logger = logger;
                PlateRecognitionCommon.AppInfo = appInfo;
            }
        }

        [Fact]
        public void VitClientGivesItsParkingZonesAsGeneralZones()
        {
            var type = typeof(ParkingZoneSettings).Assembly.GetType("PlateRecognition.Client.Configurator.VitSettingsEditor.VitClient", true);
            var client = (IGeneralZonesAnalyst)Activator.CreateInstance(type, true);
            var north = Guid.NewGuid();
            var south = Guid.NewGuid();
            var settings = new GeneralSettings
            {
                ParkingZones = new List<ParkingZoneSettings>
                {
                    new ParkingZoneSettings { ZoneId = north, ZoneName = "North", MaxCount = 40 },
                    new ParkingZoneSettings { ZoneId = south, ZoneName = "South", MaxCount = 10 }
                }
            };

            var zones = client.GetGeneralZones(settings);

            Assert.Equal(new[] { north, south }, zones.Select(z => z.Id));
            Assert.Equal(new[] { "North", "South" }, zones.Select(z => z.Name));
            Assert.Empty(client.GetGeneralZones(new GeneralSettings()));
            Assert.Empty(client.GetGeneralZones(null));
        }
    }
}
