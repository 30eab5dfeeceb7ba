using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ConfigStorage.Common;
using ConfigStorage.StorageProviding;
using Gardalor;
using Gardalor.ClientServer;
using Gardalor.ClientServer.RemoteClientControl;
using Gardalor.ClientServer.Videowall;
using Gardalor.Config;
using Gardalor.ConfigProviding;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Backend.Tests
{
    // Monitoring report (MonitoringReporter over MonitoringInfoPublisher): while this server is the store, the
    // system's watched servers and their enabled cameras are posted to the monitoring server with its credentials.
    public class ConfigStorageMonitoringTests
    {
        private sealed class OwnStore : IStorageService
        {
            public event Action AttachmentChanged { add { } remove { } }
            // Detached when the test ends: the reporter's loop has no stop and posts again every minute, to a port a
            // later test's stand-in may hold by then.
            public bool Attached = true;
            public bool IsStorageAvailable() => Attached;
            public StorageInfo GetStorageInfo() => StorageInfo.Empty;
            public void SaveStorageInfo(AuthInfo authInfo, StorageInfo storageInfo) { }
            public IServerConfigClient LoadStorageSettings() => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo) => null;
            public IServerConfigClient LoadStorageSettings(AuthInfo authInfo, ServerUrls serverUrls) => null;
        }

        private sealed class StoreConfig : IConfigStorageReader
        {
            private readonly CommonConfig _config;
            public StoreConfig(CommonConfig config) { _config = config; }
            public CommonConfig GetConfig() => _config;
            public TimedServersConnectionsInfo GetTimedServersConnectionsInfo() => null;
            public StorageStatus GetStorageStatus() => null;
            public byte[] GetServerFile(Guid serverId) => null;
            public List<Guid> FilterServerIds(List<Guid> serverIds) => serverIds;
            public CommonConfigInfo GetCommonConfigInfo() => null;
            public VideowallConfig GetVideowallConfig() => null;
            public SingleServerConfig GetSingleServerConfig(Guid serverId) => null;
            public ServerAttachmentStatus GetServerAttachmentStatus(Guid serverId) => default(ServerAttachmentStatus);
            public DateTimeLabel GetDateTimeLabel() => null;
            public SystemRemoteClientsInfo GetRemoteClientsInfo() => null;
        }

        [Fact]
        public void WatchedServersAndEnabledCamerasArePostedWithHashedPassword()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();

            var config = new CommonConfig("system");
            var server = new SecServer { Name = "main", ServerNetworkInfo = new ServerNetworkInfo { Ip = "127.0.0.1", Port = 8080 } };
            config.AddServer(server);
            var camera = new SecChannel { Name = "gate", Ip = "10.0.0.5" };
            var disabled = new SecChannel { Name = "off", IsDisabled = true };
            foreach (var channel in new[] { camera, disabled })
            {
                config.ChannelsConfig.AddChannel(config.ChannelsConfig.RootSecObject, channel);
                config.ChannelsBindings[channel.Id] = new ChannelBindings { ServerId = server.Id };
            }
            config.MonitoringInfo = new MonitoringInfo
            {
                MonitoringIsEnabled = true,
                MonitoringUrl = "127.0.0.1:" + port,
                MonitoringUserName = "watcher",
                MonitoringPass = "abc",
                ServerForMonitoring = new List<Guid> { server.Id }
            };

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                var disabledFeatures = new DisabledFeaturesInfo(false, false);
                var store = new OwnStore();
                var reporter = new MonitoringReporter(new MonitoringInfoPublisher(disabledFeatures), disabledFeatures,
                    new StoreConfig(config), store);
                reporter.StartReporting();
                try
                {
                    var got = listener.GetContextAsync();
                    Assert.True(got.Wait(15000));
                    var context = got.Result;
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();
                    context.Response.Close();

                    Assert.Equal("/api/SaveMonitoringServers", context.Request.Url.AbsolutePath);
                    var sent = JObject.Parse(body);
                    Assert.Equal("watcher", (string)sent["Login"]);
                    Assert.Equal("a9993e364706816aba3e25717850c26c9cd0d89d", (string)sent["Password"]);
                    var sentServer = sent["Data"]["Servers"].Single();
                    Assert.Equal(server.Id, (Guid)sentServer["ServerId"]);
                    Assert.Equal(new[] { "gate" }, sentServer["Cameras"].Select(c => (string)c["Name"]).ToArray());
                }
                finally
                {
                    store.Attached = false;
                }
            }
        }
    }
}
