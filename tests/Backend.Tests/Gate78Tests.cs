using System;
using System.IO;
using Gardalor;
using Gardalor.GUI;
using Gate.Common;
using Gate.VideoBridge.Common;
using Xunit;

namespace Backend.Tests
{
    // Issue 45: 051's gate video bridge keeps its settings (server, user, window places, start task) in
    // GateVideoBridge.settings under the client's config folder: loaded at start, saved from its settings form.
    public class Gate78Tests
    {
        private sealed class ConfigRoot : IClientConfigRootPathProvider
        {
            public string ConfigPaths { get; set; }
        }

        [Fact]
        public void BridgeSettingsAreSavedAndLoadedBack()
        {
            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate78-" + Guid.NewGuid().ToString("N")) };
            try
            {
                GateVideoBridgeSettings.LoadSettings(root);
                var settings = GateVideoBridgeSettings.Instance;
                Assert.Equal("127.0.0.1", settings.ServerIp);
                Assert.Equal(8080, settings.ServerPort);
                Assert.Equal("root", settings.UserName);

                var channelId = Guid.NewGuid();
                settings.ServerPort = 18080;
                settings.UserPassword = "secret";
                settings.SetWindowGeometry(channelId, new WindowGeometry(10, 20, 640, 480));
                ApplicationStartScheduler.ScheduleApplicationStart();
                Assert.True(settings.IsApplicationStartScheduled);
                settings.SaveSettings();

                GateVideoBridgeSettings.LoadSettings(root);
                var loaded = GateVideoBridgeSettings.Instance;
                Assert.NotSame(settings, loaded);
                Assert.Equal(18080, loaded.ServerPort);
                Assert.Equal(MD5Helper.MD5HashWithCheckEmpty("secret"), loaded.UserPasswordHash);
                Assert.True(loaded.IsApplicationStartScheduled);
                WindowGeometry geometry;
                Assert.True(loaded.TryGetWindowGeometry(channelId, out geometry));
                Assert.Equal(640, geometry.Width);
                Assert.False(loaded.TryGetWindowGeometry(Guid.NewGuid(), out geometry));
            }
            finally
            {
                if (Directory.Exists(root.ConfigPaths))
                    Directory.Delete(root.ConfigPaths, true);
            }
        }

        // A damaged settings file does not stop the bridge's start: the error is logged and the defaults are taken.
        [Fact]
        public void DamagedSettingsFileGivesDefaults()
        {
            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate78-" + Guid.NewGuid().ToString("N")) };
            Directory.CreateDirectory(root.ConfigPaths);
            try
            {
                File.WriteAllBytes(Path.Combine(root.ConfigPaths, "GateVideoBridge.settings"), new byte[] { 1, 2, 3 });
                GateVideoBridgeSettings.LoadSettings(root);
                Assert.Equal("127.0.0.1", GateVideoBridgeSettings.Instance.ServerIp);
                Assert.False(GateVideoBridgeSettings.Instance.IsApplicationStartScheduled);
            }
            finally
            {
                Directory.Delete(root.ConfigPaths, true);
            }
        }
    }
}
