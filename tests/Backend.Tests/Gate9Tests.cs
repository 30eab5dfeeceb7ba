using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Gardalor;
using Gardalor.Config;
using Gardalor.GUI;
using Gate.Common;
using Gate.VideoBridge.Common;
using Gate.VideoBridge.Services;
using Xunit;

namespace Backend.Tests
{
    // Issue 45: 051's gate video bridge takes its configuration from the server named in its settings
    // (ServerBridge.GetConfigFromServer, ClientConfigHolder) and builds its live channels from it (RtChannelsProvider).
    public class Gate9Tests
    {
        private sealed class ConfigRoot : IClientConfigRootPathProvider
        {
            public string ConfigPaths { get; set; }
        }

        // A server that does not answer: the load fails (logged as "server unavailable"), no configuration is kept,
        // the read-only config controller says none exists and a channel asked for is not made.
        [Fact]
        public void BridgeWithoutReachableServerKeepsNoConfigAndMakesNoChannel()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var root = new ConfigRoot { ConfigPaths = Path.Combine(Path.GetTempPath(), "gate9-" + Guid.NewGuid().ToString("N")) };
            try
            {
                GateVideoBridgeSettings.LoadSettings(root);
                GateVideoBridgeSettings.Instance.ServerIp = "127.0.0.1";
                GateVideoBridgeSettings.Instance.ServerPort = closedPort;

                var assembly = typeof(RtChannelsProvider).Assembly;
                var bridgeType = assembly.GetType("Gate.VideoBridge.Common.ServerBridge", true);
                var bridge = Activator.CreateInstance(bridgeType, true);
                bridgeType.GetField("Instance").SetValue(null, bridge);

                Assert.False((bool)bridgeType.GetMethod("GetConfigFromServer").Invoke(bridge, null));

                var controller = (ICommonConfigController)Activator.CreateInstance(
                    assembly.GetType("Gate.VideoBridge.Services.GateCommonConfigController", true), true);
                Assert.False(controller.ConfigExists);

                var provider = new RtChannelsProvider();
                var channelId = Guid.NewGuid();
                Assert.Null(provider.GetRealTimeCameraChannel(channelId));
                Assert.True(provider.IsRealTimeCameraChannelExist(channelId));
            }
            finally
            {
                if (Directory.Exists(root.ConfigPaths))
                    Directory.Delete(root.ConfigPaths, true);
            }
        }
    }
}
